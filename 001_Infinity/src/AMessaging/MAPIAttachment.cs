/*
 * Exposes one attachment of a MAPI message as a stream. It keeps the attachment's index, name,
 * size and owning message. Each open call reopens the attachment through the message by index and
 * opens its binary data property, with modify access when writing is requested.
 */
namespace AMessaging
{
	using System.IO;
	using OpenNETCF.Runtime.InteropServices.ComTypes;
	using cemapi;
	
	internal class MAPIAttachment : IMAPIAttachment
	{
		string fileName;
		int	attachNum;
		int size;
		MAPIMessage msg;
		
		public MAPIAttachment(string fileName, int attachNum, int size, MAPIMessage msg)
		{
			this.fileName = fileName;
			this.attachNum = attachNum;
			this.size = size;
			this.msg = msg;
		}

		public string FileName
		{
			get{return fileName;}
		}

		public int Size
		{
			get{return size;}
		}

		public IMAPIMessage Message
		{
			get{return msg;}
		}
		
		/// <summary>
		/// Wraps the native stream together with the stored size to give callers a
		/// System.IO.Stream. A new attachment object is opened on every call and none is kept in
		/// fields.
		/// </summary>
		public Stream OpenAttachment(bool writeAccess)
		{
            cemapi.IAttach att = msg.OpenAttach(attachNum);
            IStream stm = att.OpenProperty(PropTags.PR_ATTACH_DATA_BIN,
                writeAccess ? cemapi.OpenPropertyFlags.Modify : cemapi.OpenPropertyFlags.None);
			return new StreamWrapper(stm, size, writeAccess);
		}
		
		/// <summary>
		/// Opens the data the same way as OpenAttachment but returns the raw IStream without the
		/// wrapper.
		/// </summary>
		public IStream OpenAttachmentNative(bool writeAccess)
		{
            cemapi.IAttach att = msg.OpenAttach(attachNum);
            IStream stm = att.OpenProperty(PropTags.PR_ATTACH_DATA_BIN,
                writeAccess ? cemapi.OpenPropertyFlags.Modify : cemapi.OpenPropertyFlags.None);
			return stm;
		}
	}
}
