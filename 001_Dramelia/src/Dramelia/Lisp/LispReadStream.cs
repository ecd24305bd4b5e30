namespace Dramelia.Lisp
{
    /// <summary>
    /// A read position on a string. next and peek give '\0' at the end, where next does not move.
    /// </summary>
    public class LispReadStream
    {
        private readonly string m_text;
        private int m_position;

        public LispReadStream(string text)
        {
            m_text = text ?? string.Empty;
        }

        public int position
        {
            get { return m_position; }
            set { m_position = value < 0 ? 0 : (value > m_text.Length ? m_text.Length : value); }
        }

        public bool atEnd()
        {
            return m_position >= m_text.Length;
        }

        public char next()
        {
            return m_position < m_text.Length ? m_text[m_position++] : '\0';
        }

        public char peek()
        {
            return m_position < m_text.Length ? m_text[m_position] : '\0';
        }

        /// <summary>
        /// Moves by count characters (negative moves back), kept within the text.
        /// </summary>
        public void skip(int count)
        {
            position = m_position + count;
        }

        /// <summary>
        /// Consumes the next character if it is ch.
        /// </summary>
        public bool peekFor(char ch)
        {
            if (m_position < m_text.Length && m_text[m_position] == ch)
            {
                m_position++;
                return true;
            }
            return false;
        }

        public string upToEnd()
        {
            string rest = m_text.Substring(m_position);
            m_position = m_text.Length;
            return rest;
        }
    }
}
