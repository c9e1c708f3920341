// Stand-in for the device's MAPI message store (cemapi): one SMS store with an Inbox and Sent Items,
// kept as inbox.txt and sent.txt in the device folder's sms folder (format in README). Changes to
// the files (a new message from the modem, DoSendMessage) and flag writes reach the advise sink as
// events on the UI thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using AMessaging;
using OpenNETCF.Runtime.InteropServices.ComTypes;

namespace cemapi
{
    public enum PropTags : uint
    {
        PR_ENTRYID = 0x0FFF0102,
        PR_PARENT_ENTRYID = 0x0E090102,
        PR_DISPLAY_NAME = 0x3001001F,
        PR_SUBJECT = 0x0037001F,
        PR_MESSAGE_DELIVERY_TIME = 0x0E060040,
        PR_MESSAGE_FLAGS = 0x0E070003,
        PR_SENDER_NAME = 0x0C1A001F,
        PR_SENDER_EMAIL_ADDRESS = 0x0C1F001F,
        PR_EMAIL_ADDRESS = 0x3003001F,
        PR_CONTENT_LENGTH = 0x00090003,
        PR_IPM_SENTMAIL_ENTRYID = 0x0E0A0102,
        PR_ATTACH_DATA_BIN = 0x37010102,
    }

    public enum OpenPropertyFlags { None = 0, Modify = 1 }

    public interface IPropValue
    {
        byte[] AsBinary { get; }
        string AsString { get; }
        uint AsUInt32 { get; }
        DateTime AsDateTime { get; }
    }

    public struct SRow { public IPropValue[] propVals; }

    public interface IMAPIProp { IPropValue[] GetProps(PropTags[] tags); }

    public interface IMAPITable
    {
        void SetColumns(PropTags[] tags);
        uint GetRowCount();
        SRow[] QueryRows(int count);
        void SeekRow(uint row);
        uint QueryPosition();
        void SortRows(PropTags tag, TableSortOrder order);
    }

    public interface IMessage : IMAPIProp
    {
        void SetProps(PropTags tag, uint value);
        IMAPITable GetRecipientTable();
    }

    public interface IAttach : IMAPIProp { IStream OpenProperty(PropTags tag, OpenPropertyFlags flags); }

    public interface IMAPIFolder : IMAPIProp
    {
        IMAPITable GetHierarchyTable();
        IMAPITable GetContentsTable();
        IMessage OpenEntryAsMessage(byte[] entryID);
        void DeleteMessages(byte[][] entryIDs);
        void DeleteMessage(byte[] entryID);
        void EmptyFolder();
        IMAPIFolder CreateFolder(string name, bool openIfExists);
        DeleteFolderResult DeleteFolder(byte[] entryID, bool delSubFolders, bool delMessages);
        void CopyMessages(byte[][] entryIDs, IMAPIFolder destFolder, bool move);
    }

    public delegate void AdviseSink(byte[] newID, byte[] oldID, EEventMask mask);

    public interface IMsgStore : IMAPIProp
    {
        byte[] GetReceiveFolder();
        IMAPIFolder OpenEntryAsFolder(byte[] entryID);
        IMessage OpenEntryAsMessage(byte[] entryID);
        void Advise(EEventMask mask, AdviseSink sink);
    }

    public interface IMAPISession
    {
        IMAPITable GetMsgStoresTable();
        IMsgStore OpenMsgStore(byte[] entryID);
    }

    public static class MAPIFunctions
    {
        static Session session;
        public static IMAPISession MAPILogonEx() { return session ?? (session = new Session()); }
    }

    class Value : IPropValue
    {
        readonly object v;
        public Value(object v) { this.v = v; }
        public byte[] AsBinary { get { return v as byte[] ?? Encoding.UTF8.GetBytes(v.ToString()); } }
        public string AsString { get { return v as string ?? ""; } }
        public uint AsUInt32 { get { return (uint)v; } }
        public DateTime AsDateTime { get { return (DateTime)v; } }
    }

    class Table : IMAPITable
    {
        readonly List<Func<PropTags, object>> rows;
        PropTags[] columns = { PropTags.PR_ENTRYID };
        int cursor;
        public Table(List<Func<PropTags, object>> rows) { this.rows = rows; }
        public void SetColumns(PropTags[] tags) { columns = tags; }
        public uint GetRowCount() { return (uint)rows.Count; }
        public void SeekRow(uint row) { cursor = (int)row; }
        public uint QueryPosition() { return (uint)cursor; }

        public SRow[] QueryRows(int count)
        {
            List<SRow> r = new List<SRow>();
            for (; count > 0 && cursor < rows.Count; count--, cursor++)
                r.Add(new SRow { propVals = Array.ConvertAll(columns, t => (IPropValue)new Value(rows[cursor](t))) });
            return r.ToArray();
        }

        public void SortRows(PropTags tag, TableSortOrder order)
        {
            rows.Sort((a, b) => Comparer<object>.Default.Compare(a(tag), b(tag)) * (order == TableSortOrder.TABLE_SORT_DESCEND ? -1 : 1));
            cursor = 0;
        }
    }

    class Message : IMessage
    {
        public string ID, Address, Name, Text;
        public uint Flags;
        public DateTime Time;
        public Folder Folder;

        public object Get(PropTags t)
        {
            switch (t)
            {
                case PropTags.PR_ENTRYID: return Encoding.UTF8.GetBytes(ID);
                case PropTags.PR_PARENT_ENTRYID: return Encoding.UTF8.GetBytes(Folder.Name);
                case PropTags.PR_SUBJECT: return Text;
                case PropTags.PR_MESSAGE_DELIVERY_TIME: return Time;
                case PropTags.PR_MESSAGE_FLAGS: return Flags;
                case PropTags.PR_SENDER_NAME: return Name == "" ? Address : Name;
                case PropTags.PR_SENDER_EMAIL_ADDRESS: return Address;
                case PropTags.PR_CONTENT_LENGTH: return (uint)Text.Length;
                default: return "";
            }
        }

        public IPropValue[] GetProps(PropTags[] tags)
        {
            lock (Folder.Store) return Array.ConvertAll(tags, t => (IPropValue)new Value(Get(t)));
        }

        public void SetProps(PropTags tag, uint value)
        {
            if (tag != PropTags.PR_MESSAGE_FLAGS) return;
            lock (Folder.Store)
            {
                if (Flags == value) return;
                Flags = value;
                Folder.Save();
                Folder.Store.Raise(ID, EEventMask.fnevObjectModified);
            }
        }

        public IMAPITable GetRecipientTable()
        {
            List<Func<PropTags, object>> rows = new List<Func<PropTags, object>>();
            if ((Flags & (uint)EMessageFlags.MSGFLAG_FROMME) != 0)
                rows.Add(t => t == PropTags.PR_EMAIL_ADDRESS ? Address : t == PropTags.PR_DISPLAY_NAME ? (object)Name : "");
            return new Table(rows);
        }
    }

    class Folder : IMAPIFolder
    {
        public readonly string Name;
        public readonly Store Store;
        public List<Message> Messages = new List<Message>();
        DateTime stamp;
        static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public Folder(Store store, string name) { Store = store; Name = name; }
        public string FileName { get { return Path.Combine(Store.Path, Name + ".txt"); } }

        static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\r", "").Replace("\n", "\\n").Replace("\t", "\\t"); }

        static string Unescape(string s)
        {
            StringBuilder b = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 == s.Length) { b.Append(s[i]); continue; }
                char c = s[++i];
                b.Append(c == 'n' ? '\n' : c == 't' ? '\t' : c);
            }
            return b.ToString();
        }

        /// <summary>
        /// Reads the file when it changed, keeping the objects of messages already known; with
        /// report, it raises what was created, modified or deleted.
        /// </summary>
        public void Reload(bool report)
        {
            DateTime now = File.Exists(FileName) ? File.GetLastWriteTimeUtc(FileName) : DateTime.MinValue;
            if (now == stamp) return;
            stamp = now;
            List<Message> old = Messages;
            Messages = new List<Message>();
            foreach (string line in File.Exists(FileName) ? File.ReadAllLines(FileName, Encoding.UTF8) : new string[0])
            {
                string[] p = line.Split('\t');
                if (p.Length < 6) continue;
                Message m = old.Find(x => x.ID == p[0]);
                Message n = new Message
                {
                    ID = p[0], Flags = uint.Parse(p[1]), Time = Epoch.AddSeconds(long.Parse(p[2])),
                    Address = p[3], Name = p[4], Text = Unescape(p[5]), Folder = this
                };
                if (m == null)
                    Raise(report, n.ID, EEventMask.fnevObjectCreated);
                else if (m.Flags != n.Flags || m.Text != n.Text || m.Time != n.Time)
                {
                    m.Flags = n.Flags; m.Text = n.Text; m.Time = n.Time;
                    Raise(report, n.ID, EEventMask.fnevObjectModified);
                }
                Messages.Add(m ?? n);
            }
            foreach (Message o in old)
                if (!Messages.Exists(x => x.ID == o.ID)) Raise(report, o.ID, EEventMask.fnevObjectDeleted);
        }

        void Raise(bool report, string id, EEventMask e)
        {
            if (report) Store.Raise(id, e);
        }

        public void Save()
        {
            StringBuilder b = new StringBuilder();
            foreach (Message m in Messages)
                b.Append(m.ID + "\t" + m.Flags + "\t" + (long)(m.Time - Epoch).TotalSeconds +
                    "\t" + m.Address + "\t" + m.Name + "\t" + Escape(m.Text) + "\n");
            Directory.CreateDirectory(Store.Path);
            File.WriteAllText(FileName, b.ToString(), new UTF8Encoding(false));
            stamp = File.GetLastWriteTimeUtc(FileName);
        }

        public IPropValue[] GetProps(PropTags[] tags)
        {
            return Array.ConvertAll(tags, t => (IPropValue)new Value(t == PropTags.PR_DISPLAY_NAME ? Name : (object)Encoding.UTF8.GetBytes(Name)));
        }

        /// <summary>A folder's subfolders are the .txt files in the directory of its name.</summary>
        public IMAPITable GetHierarchyTable()
        {
            string dir = Path.Combine(Store.Path, Name);
            List<Func<PropTags, object>> rows = new List<Func<PropTags, object>>();
            if (Directory.Exists(dir))
                foreach (string f in Directory.GetFiles(dir, "*.txt"))
                {
                    byte[] id = Encoding.UTF8.GetBytes(Name + "/" + Path.GetFileNameWithoutExtension(f));
                    rows.Add(t => id);
                }
            return new Table(rows);
        }

        public IMAPITable GetContentsTable()
        {
            lock (Store) return new Table(Messages.ConvertAll(m => (Func<PropTags, object>)m.Get));
        }

        public IMessage OpenEntryAsMessage(byte[] entryID)
        {
            string id = Encoding.UTF8.GetString(entryID);
            lock (Store) return Messages.Find(m => m.ID == id);
        }

        public void DeleteMessages(byte[][] entryIDs) { foreach (byte[] id in entryIDs) DeleteMessage(id); }

        public void DeleteMessage(byte[] entryID)
        {
            string id = Encoding.UTF8.GetString(entryID);
            lock (Store)
            {
                if (Messages.RemoveAll(m => m.ID == id) == 0) return;
                Save();
                Store.Raise(id, EEventMask.fnevObjectDeleted);
            }
        }

        public void EmptyFolder() { lock (Store) { Messages.Clear(); Save(); } }
        public IMAPIFolder CreateFolder(string name, bool openIfExists)
        {
            Folder f = Store.Open(Name + "/" + name);
            Directory.CreateDirectory(Path.Combine(Store.Path, Name));
            if (!File.Exists(f.FileName)) f.Save();
            return f;
        }
        public DeleteFolderResult DeleteFolder(byte[] entryID, bool delSubFolders, bool delMessages) { throw new NotSupportedException("The SMS store has no subfolders."); }
        public void CopyMessages(byte[][] entryIDs, IMAPIFolder destFolder, bool move) { throw new NotSupportedException("Copying is not offered."); }
    }

    class Store : IMsgStore
    {
        public readonly string Path;
        readonly List<Folder> folders = new List<Folder>();
        readonly List<KeyValuePair<string, EEventMask>> pending = new List<KeyValuePair<string, EEventMask>>();
        EEventMask mask;
        AdviseSink sink;
        System.Windows.Forms.Timer timer;

        public Store()
        {
            Path = System.IO.Path.Combine(Microsoft.WindowsMobile.PocketOutlook.Device.Folder, "sms");
            Open("inbox");
            Open("sent");
        }

        public IPropValue[] GetProps(PropTags[] tags)
        {
            return Array.ConvertAll(tags, t => (IPropValue)new Value(t == PropTags.PR_DISPLAY_NAME ? "SMS" :
                t == PropTags.PR_IPM_SENTMAIL_ENTRYID ? Encoding.UTF8.GetBytes("sent") : (object)Encoding.UTF8.GetBytes("sms")));
        }

        public byte[] GetReceiveFolder() { return Encoding.UTF8.GetBytes("inbox"); }
        public IMAPIFolder OpenEntryAsFolder(byte[] entryID) { return Open(Encoding.UTF8.GetString(entryID)); }

        public Folder Open(string name)
        {
            lock (this)
            {
                Folder f = folders.Find(x => x.Name == name);
                if (f == null)
                {
                    folders.Add(f = new Folder(this, name));
                    f.Reload(false);
                }
                return f;
            }
        }
        public IMessage OpenEntryAsMessage(byte[] entryID)
        {
            lock (this) foreach (Folder f in folders) { IMessage m = f.OpenEntryAsMessage(entryID); if (m != null) return m; }
            return null;
        }

        /// <summary>Events are delivered by a UI-thread timer, which also watches the files.</summary>
        public void Advise(EEventMask mask, AdviseSink sink)
        {
            this.mask = mask;
            this.sink = sink;
            if (timer != null) return;
            timer = new System.Windows.Forms.Timer();
            timer.Interval = 1000;
            timer.Tick += delegate { Poll(); };
            timer.Enabled = true;
        }

        public void Raise(string id, EEventMask e) { pending.Add(new KeyValuePair<string, EEventMask>(id, e)); }

        public void Poll()
        {
            List<KeyValuePair<string, EEventMask>> events;
            lock (this)
            {
                foreach (Folder f in folders) f.Reload(true);
                events = new List<KeyValuePair<string, EEventMask>>(pending);
                pending.Clear();
            }
            foreach (KeyValuePair<string, EEventMask> e in events)
                if ((mask & e.Value) != 0 && sink != null)
                {
                    byte[] id = Encoding.UTF8.GetBytes(e.Key);
                    sink(id, id, e.Value);
                }
        }
    }

    class Session : IMAPISession
    {
        readonly Store store = new Store();

        public IMAPITable GetMsgStoresTable()
        {
            return new Table(new List<Func<PropTags, object>> { t => t == PropTags.PR_DISPLAY_NAME ? "SMS" : (object)Encoding.UTF8.GetBytes("sms") });
        }

        public IMsgStore OpenMsgStore(byte[] entryID) { return store; }
    }
}
