/*
 * Block-type markers stored as a byte, plus internal handlers for received data and for a closing
 * announcement.
 */
namespace de.torriren.nchannel
{
	enum BlockType : byte
    {
		None = 0,
		Preamble = 1,
		Data = 2,
		ClosingAnnouncement = 4
	}

	delegate void DataHandler(byte[] data);

	delegate void ClosingAnnouncementHandler();
}
