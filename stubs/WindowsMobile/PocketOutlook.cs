// Stand-in for Microsoft.WindowsMobile.PocketOutlook (Pocket Outlook on the device): only the members
// Infinity calls. Contacts and tasks come from plain text stores in the device folder (README).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace Microsoft.WindowsMobile.PocketOutlook
{
    public enum Importance { Low = 0, Normal = 1, High = 2 }

    public class PimItem
    {
        /// <summary>The device's item card; there is none here, so nothing opens.</summary>
        public void ShowDialog() { }
    }

    /// <summary>Unset text properties are empty, as on the device.</summary>
    public class Contact : PimItem
    {
        public Contact()
        {
            FileAs = MobileTelephoneNumber = HomeTelephoneNumber = Home2TelephoneNumber = HomeFaxNumber = BusinessTelephoneNumber =
                Business2TelephoneNumber = AssistantTelephoneNumber = CarTelephoneNumber = RadioTelephoneNumber =
                Email1Address = Email2Address = Email3Address = "";
        }

        public string FileAs { get; set; }
        public string MobileTelephoneNumber { get; set; }
        public string HomeTelephoneNumber { get; set; }
        public string Home2TelephoneNumber { get; set; }
        public string HomeFaxNumber { get; set; }
        public string BusinessTelephoneNumber { get; set; }
        public string Business2TelephoneNumber { get; set; }
        public string AssistantTelephoneNumber { get; set; }
        public string CarTelephoneNumber { get; set; }
        public string RadioTelephoneNumber { get; set; }
        public string Email1Address { get; set; }
        public string Email2Address { get; set; }
        public string Email3Address { get; set; }
        public Bitmap Picture { get; set; }
    }

    public class Task : PimItem
    {
        public string Subject { get; set; }
        public bool Complete { get; set; }
        public DateTime DueDate { get; set; }
        public Importance Importance { get; set; }
        public override string ToString() { return Subject; }
    }

    public class Recipient
    {
        public Recipient(string name, string address) { Name = name; Address = address; }
        public string Name { get; private set; }
        public string Address { get; private set; }
    }

    public class ContactCollection : List<Contact> { }
    public class TaskCollection : List<Task> { }
    public class ContactFolder { public ContactCollection Items = new ContactCollection(); }

    /// <summary>The device's task folder is live: its items are the tasks as tasks.txt holds them when read.</summary>
    public class TaskFolder
    {
        public TaskCollection Items
        {
            get
            {
                TaskCollection items = new TaskCollection();
                foreach (Dictionary<string, string> r in OutlookSession.Records("tasks.txt"))
                {
                    Task t = new Task();
                    t.Subject = OutlookSession.Get(r, "Subject");
                    t.Complete = OutlookSession.Get(r, "Complete") == "True";
                    t.DueDate = OutlookSession.Get(r, "Due") == "" ? new DateTime(4501, 1, 1) : DateTime.Parse(OutlookSession.Get(r, "Due"));
                    t.Importance = OutlookSession.Get(r, "Importance") == "" ? Importance.Normal : (Importance)Enum.Parse(typeof(Importance), OutlookSession.Get(r, "Importance"));
                    items.Add(t);
                }
                return items;
            }
        }
    }

    /// <summary>
    /// Reads contacts.txt of the device folder when it opens, tasks.txt whenever its tasks are read:
    /// records of "Key=value" lines, separated by a blank line. A missing file is an empty folder.
    /// </summary>
    public class OutlookSession : IDisposable
    {
        public ContactFolder Contacts = new ContactFolder();
        public TaskFolder Tasks = new TaskFolder();

        public OutlookSession()
        {
            foreach (Dictionary<string, string> r in Records("contacts.txt"))
            {
                Contact c = new Contact();
                c.FileAs = Get(r, "FileAs"); c.MobileTelephoneNumber = Get(r, "Mobile");
                c.HomeTelephoneNumber = Get(r, "Home"); c.Home2TelephoneNumber = Get(r, "Home2");
                c.HomeFaxNumber = Get(r, "HomeFax"); c.BusinessTelephoneNumber = Get(r, "Work");
                c.Business2TelephoneNumber = Get(r, "Work2"); c.AssistantTelephoneNumber = Get(r, "Assistant");
                c.CarTelephoneNumber = Get(r, "Car"); c.RadioTelephoneNumber = Get(r, "Radio");
                c.Email1Address = Get(r, "Email1"); c.Email2Address = Get(r, "Email2"); c.Email3Address = Get(r, "Email3");
                string pic = Get(r, "Picture");
                if (pic != "" && File.Exists(Path.Combine(Device.Folder, pic)))
                    c.Picture = new Bitmap(Path.Combine(Device.Folder, pic));
                Contacts.Items.Add(c);
            }
        }

        internal static string Get(Dictionary<string, string> r, string key)
        {
            string v;
            return r.TryGetValue(key, out v) ? v : "";
        }

        internal static List<Dictionary<string, string>> Records(string file)
        {
            List<Dictionary<string, string>> list = new List<Dictionary<string, string>>();
            string path = Path.Combine(Device.Folder, file);
            if (!File.Exists(path)) return list;
            Dictionary<string, string> cur = null;
            foreach (string line in File.ReadAllLines(path))
            {
                int eq = line.IndexOf('=');
                if (eq < 0) { cur = null; continue; }
                if (cur == null) list.Add(cur = new Dictionary<string, string>());
                cur[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
            return list;
        }

        public void Dispose() { }
    }

    /// <summary>The device folder: INFINITY_DEVICE, else "device" beside the program.</summary>
    public static class Device
    {
        public static string Folder
        {
            get
            {
                return Environment.GetEnvironmentVariable("INFINITY_DEVICE") ??
                    Path.Combine(Path.GetDirectoryName(typeof(Device).Assembly.Location), "device");
            }
        }
    }
}

namespace Microsoft.WindowsMobile.PocketOutlook.MessageInterception
{
    /// <summary>Only here so that the namespace exists; nothing uses it.</summary>
    public class MessageInterceptor { }
}
