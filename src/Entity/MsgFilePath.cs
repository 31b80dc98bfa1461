namespace JSON.GTA.Entity
{
    /// <summary>
    /// The small, middle and large paths of an image attached to a message.
    /// </summary>
    public class MsgFilePath
    {
        public MsgFilePath(string sPath, string mPath, string lPath)
        {
            SPath = sPath;
            MPath = mPath;
            LPath = lPath;
        }

        public string SPath { get; private set; }
        public string MPath { get; private set; }
        public string LPath { get; private set; }
    }
}
