using System;
using System.IO;
using System.Text;

namespace Infinity {
	public class Debug {
		/// <summary>
		/// Удаляет устаревшие файлы
		/// </summary>
		public static void Clear() {
			try {
				// Читаем все файлы
				string[] names = Directory.GetFiles("\\", "*_InfinityDebug.txt");

				// Проверяем дату
				foreach (string name in names) {
					// Names look like "\YYYYMMDD_InfinityDebug.txt", so stripping the suffix and
					// the backslash leaves the 8 date digits.
					string dt = name.Replace("_InfinityDebug.txt", "").Replace("\\", "");
					DateTime Date = new DateTime(
						Int32.Parse(dt.Substring(0, 4)), Int32.Parse(dt.Substring(4, 2)), Int32.Parse(dt.Substring(6, 2))
					);

					// Удаляем
					if (
						!Variables.Debug ||
						DateTime.Now - Date > TimeSpan.FromDays(8)
					) {
						// A file that can't be deleted is skipped so the rest are still checked.
						try {
							File.Delete(name);
						} catch {
						}
					}
				}
			} catch {
			}
		}

		/// <summary>
		/// Выводит в Debug сообщение, если Variables.Debug установлено на true.
		/// </summary>
		/// <param name="line">Строка выода</param>
		public static void W(string line) {
			if (!Variables.Debug) {
				return;
			}

			try {
				// One file per day at the root, named YYYYMMDD_InfinityDebug.txt to match what
				// Clear parses. The true argument appends.
				StreamWriter F = new StreamWriter(
					new StringBuilder().
					Append("\\").
					Append(DateTime.Now.Year.ToString("0000")).
					Append(DateTime.Now.Month.ToString("00")).
					Append(DateTime.Now.Day.ToString("00")).
					Append("_InfinityDebug.txt").
					ToString(), true
				);
				// The file is closed also when the write fails, so later lines can still be written.
				try {
					F.WriteLine(
						new StringBuilder().
						Append(DateTime.Now.ToShortDateString()).
						Append(" ").
						Append(DateTime.Now.ToLongTimeString()).
						Append(": ").
						Append(line).
						ToString()
					);
				} finally {
					F.Close();
				}
				F = null;
			} catch {
			}
		}

		/// <summary>
		/// Выводит в Debug сообщение, если Variables.Debug установлено на true.
		/// </summary>
		/// <param name="part">Кто кидает эту ошибку? (например LoadPage)</param>
		/// <param name="line">Строка выода</param>
		public static void W(string part, string line) {
			W(new StringBuilder().Append(part).Append(": ").Append(line).ToString());
		}

		/// <summary>
		/// Выводит в Debug сообщение об исключении, если Variables.Debug установлено на true.
		/// </summary>
		/// <param name="part">Кто кидает эту ошибку? (например LoadPage)</param>
		/// <param name="E">Исключение</param>
		public static void W(string part, Exception E) {
			// SB is emptied after each entry, so each exception's entry holds only its own text.
			StringBuilder SB = new StringBuilder();
			while (E != null) {
				W(part, SB.Append(
					E.GetType().Name).Append("\r\n").
					Append(E.Message).Append("\r\n").
					Append(E.StackTrace).ToString()
				);
				SB.Length = 0;

				E = E.InnerException;
			}
		}
	}
}
