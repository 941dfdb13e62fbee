using System.Collections.Generic;
using System.IO;

namespace DBCreator.DBL
{
    public class Tools
    {
        public string AppPath { get; set; }
        
        public int AppNo { get; set; }
        /// <summary>
        /// Reads every settings file through one cxml instance, resetting FilePath for each file,
        /// so each entry comes from its own file; a file with no entry for AppNO adds nothing.
        /// </summary>
        private List<database> ReadJointFile()
        {
            List<database> myDb = new List<database>();
            cxml my = new cxml();
            List<string> files = getDBConfig();
            foreach (string s in files)
            {
                my.FilePath = s;
                database entry = my.readJointFile();
                if (entry != null) myDb.Add(entry);
            }
            return myDb;
        }
        private List<string> getDBConfig()
        {
            List<string> files = new List<string>();
            // Only files with the ".xm" extension in AppPath count as settings files; the search
            // does not go into subfolders.
            foreach (string s in Directory.GetFiles(AppPath, "*.xm"))
            {
                files.Add(s);
            }
            return files;
        }
        public IDataBase.IDataBase db;
         /// <summary>
         /// When no settings file holds an entry for AppNo, the options dialog runs and the files are
         /// read again. If the user still saves nothing, db is left null. Only the first entry found
         /// is used.
         /// </summary>
         public void DataBaseSettings()
        {
            // AppNO is set on the shared singleton before any file is read.
            cSingltone.AppNO = AppNo;
            List<database> my = ReadJointFile();
            if (my == null || my.Count == 0)
            {
                DBCreator.GUI.frmOptions frm = new GUI.frmOptions();
                frm.ShowDialog();
                my = ReadJointFile();
                db = my.Count > 0 ? my[0] : null;
            }
            else
            {
                db = my[0];
            }
        }

        public List<database> DataBasesSettings()
        {
            cSingltone.AppNO = AppNo;
            List<database> my = ReadJointFile();
            return my;
        }
    }
}
