using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Infinity.Tests
{
    [Collection("Program")]
    public class SmsTests
    {
        readonly ProgramFixture p;
        readonly string inbox = Path.Combine(ProgramFixture.Device, "sms", "inbox.txt");
        readonly string sent = Path.Combine(ProgramFixture.Device, "sms", "sent.txt");

        public SmsTests(ProgramFixture p)
        {
            this.p = p;
            p.Home();
            p.Run(() => SMS.Show());
            p.Settle();
            ProgramFixture.WaitFor(() => Threads().Length >= 2);
        }

        AControl[] Rows() { return p.Run(() => InfinityForm.frmM.CurrentSubpage.Movable.List.Where(c => c != null).ToArray()); }
        AControl[] Threads() { return p.Run(() => SMS.pSMS.sSMS.Movable.List.Where(c => c != null && c.GetType().Name == "CMessageGroup").ToArray()); }
        CContact Of(AControl thread) { return ProgramFixture.Field<CContact>(thread, "Contact"); }
        AControl Thread(string name) { return Threads().First(t => Of(t).FileAs == name); }
        string Last(AControl thread) { return p.Run(() => (string)thread.GetType().GetProperty("LastMessage").GetValue(thread)); }

        void Open(string name)
        {
            p.Tap(Thread(name));
            Assert.Equal("sSMSView", p.SubPage);
        }

        void Back(Type page)
        {
            System.Drawing.Rectangle r = p.Run(() => ProgramFixture.Field<CButton>(page, "btnBack").DRectangle);
            p.Tap(r.X + r.Width / 2, r.Y + r.Height / 2);
        }

        string[] Bubbles() { return Rows().Where(r => r.GetType().Name == "CMessage").Select(r => ProgramFixture.Field<string>(r, "Message")).ToArray(); }

        [Fact]
        public void ThreadsAreGroupedPerCorrespondentWithLastTextAndUnreadCount()
        {
            Assert.Equal("Hi Anna!", Last(Thread("Berg, Anna")));
            ProgramFixture.WaitFor(() => Threads().Any(t => Of(t).FileAs == "Meier, Tom"));
            Assert.Equal("Archived hello", Last(Thread("Meier, Tom")));
            AControl stranger = Thread("+4915000000");
            Assert.Equal("Who is this?", Last(stranger));
            Assert.Equal(1, Of(stranger).UnreadMessages);
        }

        [Fact]
        public void OpeningAThreadShowsItInTimeOrderAndMarksItRead()
        {
            Open("Berg, Anna");
            ProgramFixture.WaitFor(() => Bubbles().Length >= 2);
            Assert.Equal(new[] { "Hello from Anna", "Hi Anna!" }, Bubbles().Take(2).ToArray());
            ProgramFixture.WaitFor(() => File.ReadAllLines(inbox).First().StartsWith("i1\t1\t"));
            Assert.Equal(0, Of(Thread("Berg, Anna")).UnreadMessages);

            // Its top bar opens the contact card, whose "Send SMS" opens it again; back twice is the conversation, whole.
            p.Tap(100, 47);
            p.Tap(Rows().First(r => r.GetType().Name == "CContactDetail" && ProgramFixture.Field<object>(r, "DType").ToString() == "SMS"));
            Back(typeof(pSMS));
            Back(typeof(pContacts));
            Assert.Equal("sSMSView", p.SubPage);
            ProgramFixture.WaitFor(() => !pSMS.IsSMSLoading && Bubbles().Length >= 2);
        }

        [Fact]
        public void ConversationOpenedFromContactDetailsShowsItsBubbles()
        {
            p.Run(() => ContactList.Show());
            p.Settle();
            p.Tap(Rows().OfType<CContact>().First(c => c.FileAs == "Berg, Anna"));
            AControl sms = Rows().First(r => r.GetType().Name == "CContactDetail" && ProgramFixture.Field<object>(r, "DType").ToString() == "SMS");
            System.Drawing.Rectangle before = p.Place(sms);
            p.Tap(sms);
            Assert.Equal("sSMSView", p.SubPage);
            ProgramFixture.WaitFor(() => !pSMS.IsSMSLoading && Bubbles().Length >= 2);
            Assert.Equal(new[] { "Hello from Anna", "Hi Anna!" }, Bubbles().Take(2).ToArray());
            Back(typeof(pSMS));
            Assert.Equal("sContactDetails", p.SubPage);
            Assert.Equal(before, p.Place(sms));
        }

        [Fact]
        public void ReplyGoesToSentItemsAndShowsButAnEmptyOneIsNotSent()
        {
            Open("Berg, Anna");
            Variables.SMS_UseTMail = false;
            try
            {
                int lines = File.ReadAllLines(sent).Length;
                p.Run(() => pSMS.txtSMSSend.Text = "");
                Send();
                Assert.Equal(lines, File.ReadAllLines(sent).Length);

                p.Run(() => pSMS.txtSMSSend.Text = "See you at 8");
                Send();
                Assert.Contains("+49 170 1234567\t\tSee you at 8", File.ReadAllLines(sent).Last());
                ProgramFixture.WaitFor(() => Bubbles().Contains("See you at 8"));
            }
            finally
            {
                Variables.SMS_UseTMail = true;
            }
        }

        void Send()
        {
            System.Drawing.Rectangle r = p.Run(() => pSMS.txtSMSSend.DRectangle);
            p.Tap(r.Right - 10, r.Y + r.Height / 2);
        }

        [Fact]
        public void MessageArrivingInTheInboxJoinsItsThreadAsUnread()
        {
            long now = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
            AControl stranger = Thread("+4915000000");
            int unread = Of(stranger).UnreadMessages;
            string last = Last(stranger), before = File.ReadAllText(inbox);
            File.AppendAllText(inbox, "i9\t0\t" + now + "\t+4915000000\t\tIt's me, Bob\n");
            ProgramFixture.WaitFor(() => Last(stranger) == "It's me, Bob");
            Assert.Equal(unread + 1, Of(stranger).UnreadMessages);

            // Deleted from the store, it leaves the thread and its unread count.
            File.WriteAllText(inbox, before);
            ProgramFixture.WaitFor(() => Last(stranger) == last);
            Assert.Equal(unread, Of(stranger).UnreadMessages);
        }
    }
}
