/*
 * Serves as the base for widgets placed on the screen. Each subclass supplies loading and saving
 * at a location, setup and teardown of shared resources, and an options dialog. The base holds
 * descriptive metadata and two static mode flags shared by every plugin. Its bounds, plus a second
 * set of underscore-prefixed bounds, round-trip through one comma-separated string. Translations
 * come from per-widget text files read in two passes: English first, then the chosen language on
 * top.
 */
using System;
using System.Text;
using System.IO;

namespace Infinity
{
    public abstract class APlugin : AControl
    {
        public bool WidgetHasOptions;
        public static bool EditMode;
        public static bool DeleteMode;

        public string Title = "";
        public string Description = "";
        public string IconFilename = "";
        public string Creator = "";
        public string Website = "";
        public string Version = "1.0";

        public abstract void Load(string Location);
        public abstract void Save(string Location);
        public abstract void LoadStatic();
        public abstract void DisposeStatic();
        public abstract void ShowOptions();

        public string BasePositionString
        {
            get
            {
                // Writes eight values in a fixed order: the four current bounds, then the four
                // underscore-prefixed ones. The setter reads them back by the same positions.
                return Left + "," + Top + "," + Width + "," + Height + "," + _LLeft + "," + _LTop + "," + _LWidth + "," + _LHeight;
            }
            set
            {
                // Parsing stops at the first bad or missing part and the catch hides the error, so
                // earlier fields keep their new values and later ones keep their old ones. For
                // example, "10,20,30" sets Left, Top and Width, then stops at Parts[3].
                try
                {
                    string[] Parts = value.Split(',');
                    Left = Convert.ToInt32(Parts[0]);
                    Top = Convert.ToInt32(Parts[1]);
                    Width = Convert.ToInt32(Parts[2]);
                    Height = Convert.ToInt32(Parts[3]);
                    _LLeft = Convert.ToInt32(Parts[4]);
                    _LTop = Convert.ToInt32(Parts[5]);
                    _LWidth = Convert.ToInt32(Parts[6]);
                    _LHeight = Convert.ToInt32(Parts[7]);
                }
                catch
                {
                }
            }
        }

        private static void LoadLanguage(string Folder, ref string[] Translations, string Language)
        {
            // The file path is StartupPath, then widgets\lang, then the widget's folder, then the
            // language name with a .txt extension; if no such file exists, Translations is left
            // unchanged.
            string FileName = Variables.StartupPath + "\\widgets\\lang\\" + Folder + "\\" + Language + ".txt";
            if (File.Exists(FileName))
            {
                int ID = -1;
                StreamReader Reader = new StreamReader(FileName, Encoding.Default);
                string Line = "";
                try
                {
                    while ((Line = Reader.ReadLine()) != null)
                    {
                        if (Line.Length > 0)
                        {
                            ID = -1;
                            // Splitting at the first '=' only lets the text itself contain '='.
                            // Keys holding any non-digit, such as a line starting with '#', are
                            // skipped. Every numeric ID must lie within the bounds of
                            // Translations.
                            string[] Parts = Line.Split(new char[] { '=' }, 2);

                            bool NotNumeric = false;
                            foreach (char c in Parts[0])
                            {
                                if (!char.IsDigit(c))
                                    NotNumeric = true;
                            }

                            if (!NotNumeric)
                            {
                                ID = Convert.ToInt32(Parts[0]);
                                if (ID >= 0)
                                    Translations[ID] = Parts[1].Replace("\\r\\n", "\r\n");
                            }
                        }
                    }
                }
                finally
                {
                    Reader.Close();
                }
            }
        }

        public static void LoadLanguage(string Folder, ref string[] Translations)
        {
            // Because English is loaded first, any ID the selected language's file lacks keeps its
            // English text.
            LoadLanguage(Folder, ref Translations, "english");
            if (Variables.Language != "english")
                LoadLanguage(Folder, ref Translations, Variables.Language);
        }
    }
}
