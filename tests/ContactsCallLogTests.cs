using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

namespace Infinity.Tests
{
    [Collection("Program")]
    public class ContactsCallLogTests
    {
        readonly ProgramFixture p;
        public ContactsCallLogTests(ProgramFixture p) { this.p = p; p.Home(); }

        AControl[] Rows() { return p.Run(() => InfinityForm.frmM.CurrentSubpage.Movable.List.Where(c => c != null).ToArray()); }

        [Fact]
        public void ContactsAreListedSortedUnderLettersAndRefreshReloadsTheStore()
        {
            p.Run(() => ContactList.Show());
            p.Settle();
            Assert.Equal("pContacts", p.Page.Name);
            Assert.Equal(new[] { "Berg, Anna", "Meier, Tom" }, Rows().OfType<CContact>().Select(c => c.FileAs).Where(n => n.Trim('Z') != "").ToArray());
            string file = Path.Combine(ProgramFixture.Device, "contacts.txt");
            string before = File.ReadAllText(file);
            File.AppendAllText(file, "\nFileAs=Adler, Zoe\nMobile=0170 111\n");
            try
            {
                p.Tap(25, 295);
                Assert.Equal(new[] { "Adler, Zoe", "Berg, Anna", "Meier, Tom" }, Rows().OfType<CContact>().Select(c => c.FileAs).Where(n => n.Trim('Z') != "").ToArray());
            }
            finally
            {
                File.WriteAllText(file, before);
                p.Run(() => ContactList.LoadContacts());
            }
        }

        [Fact]
        public void CallingFromTheContactDetailsIsRecordedInTheCallLog()
        {
            p.Run(() => ContactList.Show());
            p.Settle();
            p.Tap(Rows().OfType<CContact>().First(c => c.FileAs == "Berg, Anna"));
            AControl[] rows = Rows().Where(r => r.GetType().Name == "CContactDetail").ToArray();
            Assert.Equal(new[] { "Phone:+49 170 1234567", "SMS:+49 170 1234567", "EMail:anna@example.org" },
                rows.Select(r => ProgramFixture.Field<object>(r, "DType") + ":" + ProgramFixture.Field<string>(r, "SecondLine")).ToArray());
            string log = Path.Combine(ProgramFixture.Device, "calllog.txt");
            int calls = File.ReadAllLines(log).Length;
            p.Run(() => InfinityForm.frmM.CurrentPage.Position());
            p.Tap(rows[0]);
            string[] lines = File.ReadAllLines(log);
            Assert.Equal(calls + 1, lines.Length);
            Assert.StartsWith("2\t", lines.Last());
            Assert.Contains("+49 170 1234567", lines.Last());
        }

        [Fact]
        public void CallLogListsNewestFirstInLocalTimeOpensTheContactAndClearsTheMissedCount()
        {
            // The contacts page is made anew, for the card, as at the first start.
            pContacts first = p.Run(() => ContactList.pContacts);
            p.Run(() => { if (first != null) first.Name = ""; ContactList.pContacts = null; });
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(@"System\State\Phone"))
                k.SetValue("Missed Call Count", 3, RegistryValueKind.DWord);
            p.Run(() => CallLog.Show());
            p.Settle();
            Assert.Equal("pCallLog", p.Page.Name);
            var entries = Rows().Where(r => r.GetType().Name == "CCallLogEntry").Select(r => ProgramFixture.Field<ACallLog.ACallLogEntry>(r, "calllogentry")).ToArray();
            Assert.True(entries.Length >= 3);
            Assert.Equal(entries.OrderByDescending(e => e.StartTime).Select(e => e.StartTime), entries.Select(e => e.StartTime));
            ACallLog.ACallLogEntry anna = entries.First(e => e.Name == "Anna Berg");
            Assert.Equal(ACallLog.IOM.IOM_MISSED, anna.IOM);
            Assert.InRange((DateTime.Now - anna.StartTime).TotalSeconds, 400, 700);
            ProgramFixture.WaitFor(() => { using (RegistryKey k = Registry.CurrentUser.OpenSubKey(@"System\State\Phone")) return (int)k.GetValue("Missed Call Count") == 0; });

            p.Tap(Rows().First(r => r.GetType().Name == "CCallLogEntry" && ProgramFixture.Field<ACallLog.ACallLogEntry>(r, "calllogentry") == anna));
            Assert.Equal("pContacts", p.Page.Name);
            Assert.Equal("Berg, Anna", p.Run(() => ProgramFixture.Field<CContact>(InfinityForm.frmM.CurrentPage, "Contact").FileAs));

            // The list, the first time after the card, has its refresh key and its letter strip.
            p.Run(() => CallLog.Show());
            p.Settle();
            p.Run(() => ContactList.Show());
            p.Settle();
            Assert.NotNull(p.Run(() => InfinityForm.frmM.CurrentPage.imgLeftButton));
            Assert.True(p.Run(() => InfinityForm.Alphabet.Visible));
            p.Run(() => { if (first != null) { ContactList.pContacts.Name = ""; first.Name = "pContacts"; ContactList.pContacts = first; } });
        }
    }
}
