/*
 * Holds one message record: an integer ID and six strings. Each value sits in a public field and
 * is also exposed through a get/set property that reads and writes that same field with no checks,
 * so both routes change one shared value.
 */
using System.Web;

namespace Eltador
{
	public class AlphaMessage
	{
		public int m_MessageID;
		public string m_Message;
    public string m_Color;
    public string m_Font;
    public string m_Mode;
    public string m_Special;
    public string m_Position;

		public int MessageID
		{
			get{return m_MessageID;}
			set{m_MessageID = value;}
		}

		public string Message
		{
			get{return m_Message;}
			set{m_Message = value;}
		}

    public string Color
    {
      get{return m_Color;}
      set{m_Color = value;}
    }

    public string Font
    {
      get{return m_Font;}
      set{m_Font = value;}
    }

    public string Mode
    {
      get{return m_Mode;}
      set{m_Mode = value;}
    }

    public string Special
    {
      get{return m_Special;}
      set{m_Special = value;}
    }

    public string Position
    {
      get{return m_Position;}
      set{m_Position = value;}
    }
	}
}
