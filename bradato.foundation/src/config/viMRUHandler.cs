using System;
using System.ComponentModel;
using System.Collections;
using System.Text;
using System.Windows.Forms;

namespace bradato.foundation.config
{
    public class viMRUHandler : System.ComponentModel.Component, ISupportInitialize
    {
        #region Static Fields

        public class MRUItemClickedEventArgs : EventArgs
        {
            string _file;

            public MRUItemClickedEventArgs(string file)
            {
                _file = file;
            }

            public string File
            {
                get { return _file; }
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Define a public delegate type to be handled
        /// </summary>
        public delegate void MRUItemClickedHandler(object sender, MRUItemClickedEventArgs e);

        /// <summary>
        /// Define a public event to be exposed by the component (used in IDE)
        /// </summary>
        public event MRUItemClickedHandler MRUItemClicked;

        #endregion

        #region Menu Handling

        private ToolStripMenuItem _mruItem;
        private bool _mruIsDirty = false;
        private ArrayList _mru;
        private bool _showShortItem;

        private Hashtable _itemMap = new Hashtable();

        /// <summary>
        /// Specifies the top menu item that will be used as the MRU list parent
        /// </summary>
        [Description("Specifies the menu item that is used as the MRU list parent.")]
        public ToolStripMenuItem MruItem
        {
            get { return _mruItem; }
            set { _mruItem = value; }
        }

        /// <summary>
        /// Specifies whether the file name should be truncated
        /// </summary>
        [Description("Specifies whether the file name in the MRU entry should be truncated.")]
        [DefaultValue(false)]
        public bool ShowShortItem
        {
          get { return _showShortItem; }
          set { _showShortItem = value; }
        }

        #endregion

        #region Properties

        private int _maxFiles = 10;
        private int _displayLength = 40;

        /// <summary>
        /// Specifies the length of the MRU history file
        /// </summary>
        [Description("Specifies the length of the MRU history file.")]
        [DefaultValue(10)]
        public int MaxFiles
        {
            get { return _maxFiles; }
            set
            {
                _maxFiles = value;
                // Capacity is only shrunk when the list already fits, since a smaller capacity
                // than Count would throw.
                if (_mru != null && _mru.Count <= _maxFiles)
                    _mru.Capacity = _maxFiles;
            }
        }

        /// <summary>
        /// Specifies the length of the MRU menu text when the ShowShortItem property is true
        /// </summary>
        [DefaultValue(40)]
        [Description("Specifies the length of the MRU menu text when the ShowShortItem property is true.")]
        public int DisplayLength
        {
          get { return _displayLength; }
          set { _displayLength = value; }
        }        

        #endregion

        #region Constructors

        public viMRUHandler()
        {
        }

        public viMRUHandler(IContainer container)
        {
            container.Add(this);
        }

        #endregion

        #region Static methods

        /// <summary>
        /// Returns a shortened version (PathEllipsis) of the provided
        /// string.
        /// </summary>
        /// <param name="longName">The string to shorten</param>
        /// <param name="maxLen">Do not return string if longName.Length > maxLen</param>
        /// <returns>The shortened filename</returns>
        private string GetShortDisplayName(string longName, int maxLen)
        {
          if (longName.Length > maxLen)
          {
            // Keeps the first 10 and last 15 characters; a maxLen below 25 still gives 28
            // characters.
            longName = longName.Substring(0, 10) + "..." + longName.Substring(longName.Length - 15, 15);
          }

          return longName;
        }

        #endregion

        #region Event handlers

        protected void onToolStripMenuItemClick(object sender, EventArgs e)
        {
            // Fire MRUItemClicked
            ToolStripMenuItem item = (ToolStripMenuItem)sender;

            if (MRUItemClicked != null)
            {
                // to be consistent with the viDatabase Test Tool,
                // the toolstripmenu item string should just be the full name
                string file = (string)_itemMap[item];
                MRUItemClicked(this, new MRUItemClickedEventArgs(file));
            }
        }

        #endregion

        #region Functionality

        public void AddRecentlyUsedFile(string fileName)
        {
            // Removing first keeps each file listed once, moved to the top.
            GetMRUList().Remove(fileName);
            GetMRUList().Insert(0, fileName);

            int i = _mru.Count;
            // Trims from the end so the oldest entries go first.
            while (i > _maxFiles)
            {
                _mru.RemoveAt(--i);
            }

            _mruIsDirty = true;

            RebuildMenu();
        }

        public void RebuildMenu()
        {
            // The map is cleared with the items so it only holds live menu entries.
            _mruItem.DropDownItems.Clear();
            _itemMap.Clear();

            // Disable this menu if the MRU list is empty
            _mruItem.Enabled = (GetMRUList().Count > 0);
            int i = 1;
            foreach (string file in GetMRUList())
            {
                ToolStripMenuItem item = BuildToolStripMenuItem(i++, file);
                _itemMap.Add(item, file);
                _mruItem.DropDownItems.Add(item);
            }
        }

        private ToolStripMenuItem BuildToolStripMenuItem(int position, string text)
        {
          StringBuilder sb = new StringBuilder(text.Length + 10);
            // Only positions 1 to 9 get a keyboard mnemonic; "&1 " gives Alt+1.
            if (position < 10)
            {
                sb.Append('&');
            }
            sb.Append(position).Append(' ');
          sb.Append(_showShortItem ? GetShortDisplayName(text, _displayLength) : text);
          ToolStripMenuItem m = new ToolStripMenuItem(sb.ToString());
            m.Click += new EventHandler(onToolStripMenuItemClick);
            return m;
        }

        private ArrayList GetMRUList()
        {
            if (_mru == null)
            {
                // Load from config file and purge older items if necessary
                _mru = Load();
                // Freshly loaded data matches the config file, so nothing needs saving yet.
                _mruIsDirty = false;
                int i = _mru.Count;
                while (i > _maxFiles)
                {
                    _mru.RemoveAt(--i);
                }
            }
            return _mru;
        }

        private ArrayList Load()
        {
            ArrayList mru = new ArrayList();

            // Entries are stored as MRUSize plus MRUFile0, MRUFile1 and so on.
            int nSize = viConfigHandler.ReadInt("MRUSize", 0);
            for(int i = 0; i < nSize; ++i)
            {
              mru.Add(viConfigHandler.ReadString("MRUFile"+i, ""));
            }
            return mru;
        }

        private void Save()
        {
            ArrayList mru = GetMRUList();

            // Entries beyond the new size from earlier saves stay in the file but are not read.
            viConfigHandler.WriteInt("MRUSize", mru.Count);
            int j = 0;
            foreach (string s in mru)
            {
              viConfigHandler.WriteString("MRUFile" + j, s);
              ++j;
            }
        }

        #endregion

        #region Overrides

        protected override void Dispose(bool disposing)
        {
          // The list is written to the config file only on disposal, and only after a change.
          if (_mruIsDirty)
          {
            Save();
            _mruIsDirty = false;
          }

            base.Dispose(disposing);
        }

        #endregion

        #region ISupportInitialize Members

        public void BeginInit()
        {
            // Intentionally left blank
        }

        /// <summary>
        /// Check properties and rebuild menu
        /// </summary>
        public void EndInit()
        {
            // Skipped in the designer so a form with no MruItem can still open there.
            if (!this.DesignMode)
            {
                if (_mruItem == null)
                {
                    throw new Exception("The property 'MruItem' item cannot be set to null");
                }
                RebuildMenu();
            }
        }
        #endregion
    }
}
