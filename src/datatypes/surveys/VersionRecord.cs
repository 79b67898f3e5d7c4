namespace callerel.datatypes.surveys
{
    /// <summary>
    /// One version of a survey's seismic data: its name, the file that holds it and a comment.
    /// Files of format version 2 and later add the version's HsfID; older ones leave it null.
    /// </summary>
    public class VersionRecord
    {
        private readonly string m_name;
        private readonly string m_fileName;
        private readonly string m_comment;
        private readonly string m_hsfID;

        public VersionRecord(string name, string fileName, string comment)
            : this(name, fileName, comment, null)
        {
        }

        public VersionRecord(string name, string fileName, string comment, string hsfID)
        {
            m_name = name;
            m_fileName = fileName;
            m_comment = comment;
            m_hsfID = hsfID;
        }

        public string Name
        {
            get { return m_name; }
        }

        public string FileName
        {
            get { return m_fileName; }
        }

        public string Comment
        {
            get { return m_comment; }
        }

        public string HsfID
        {
            get { return m_hsfID; }
        }
    }
}
