/*
 * Serializable value types that carry Anti-Executable whitelist and blacklist data. Each list type
 * holds a description, a path name and two item lists, one of them named for DLL items, and each
 * blacklist item is a set of string fields. They are structs, so copying one copies the list
 * references, and every copy then shares the same List instances. A default-constructed value has
 * null lists; only the internal constructors create them.
 */
using System.Collections.Generic;

namespace Obvilix.Console.MMC.AntiExecutable
{
    [System.Serializable]
    public struct ANTIEXECUTABLEWHITELIST
    {
        private string _strDescription;
        private string _strPathName;
        private List<_AE_WHITE_LIST_ITEM> _AEWhiteListItems;
        private List<_AE_WHITE_LIST_ITEM> _AEWhiteListDLLItems;
        /// <summary>
        /// The counts become initial List capacities, not limits; a negative count throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        internal ANTIEXECUTABLEWHITELIST(int i_NoOfWLItems, int i_NoOfWLDLLItems)
        {
            _strDescription = null;
            _strPathName = null;
            _AEWhiteListItems = new List<_AE_WHITE_LIST_ITEM>(i_NoOfWLItems);
            _AEWhiteListDLLItems = new List<_AE_WHITE_LIST_ITEM>(i_NoOfWLDLLItems);
        }

        public string strDescription
        {
            get { return _strDescription; }
            set { _strDescription = value; }
        }

        public string strPathName
        {
            get { return _strPathName; }
            set { _strPathName = value; }
        }

        /// <summary>
        /// Returns the list itself, so items added through one copy of this struct appear in every
        /// copy that shares the same list.
        /// </summary>
        public List<_AE_WHITE_LIST_ITEM> AEWhiteListItems
        {
            get { return _AEWhiteListItems; }
            set { _AEWhiteListItems = value; }
        }

        public List<_AE_WHITE_LIST_ITEM> AEWhiteListDLLItems
        {
            get { return _AEWhiteListDLLItems; }
            set { _AEWhiteListDLLItems = value; }
        }
    }

    /// <summary>
    /// Because this is a struct, an item read from a List&lt;_AE_BLACK_LIST_ITEM&gt; is a copy;
    /// setting its properties changes only that copy until it is stored back into the list. strDate
    /// is kept as text and is never parsed.
    /// </summary>
    [System.Serializable]
    public struct _AE_BLACK_LIST_ITEM
    {
        private string _strSignature;
        private string _strPathName;
        private string _strComment;
        private string _strDate;
        private string _strPublisher;
        private string _strProductName;
        private string _strSignFileName;
        private string _strFileVersion;
        private string _strPubID;
        private string _strType;
        /// <summary>
        /// Takes all ten values in field order with no checks, so null or empty strings are kept as
        /// they are.
        /// </summary>
        internal _AE_BLACK_LIST_ITEM(string i_strSignature, string i_strPathName, string i_strComment, string i_strDate, string i_strPublisher, string i_strProductName, string i_strSignFileName, string i_strFileVersion, string i_strPubID,
            string i_strType)
        {
            _strSignature = i_strSignature;
            _strPathName = i_strPathName;
            _strComment = i_strComment;
            _strDate = i_strDate;
            _strPublisher = i_strPublisher;
            _strProductName = i_strProductName;
            _strSignFileName = i_strSignFileName;
            _strFileVersion = i_strFileVersion;
            _strPubID = i_strPubID;
            _strType = i_strType;
        }

        public string Signature
        {
            get { return _strSignature; }
            set { _strSignature = value; }
        }

        public string PathName
        {
            get { return _strPathName; }
            set { _strPathName = value; }
        }

        public string Comment
        {
            get { return _strComment; }
            set { _strComment = value; }
        }

        public string strDate
        {
            get { return _strDate; }
            set { _strDate = value; }
        }

        public string strPublisher
        {
            get { return _strPublisher; }
            set { _strPublisher = value; }
        }

        public string strProductName
        {
            get { return _strProductName; }
            set { _strProductName = value; }
        }

        public string strSignFileName
        {
            get { return _strSignFileName; }
            set { _strSignFileName = value; }
        }

        public string strFileVersion
        {
            get { return _strFileVersion; }
            set { _strFileVersion = value; }
        }

        public string strPubID
        {
            get { return _strPubID; }
            set { _strPubID = value; }
        }

        public string strType
        {
            get { return _strType; }
            set { _strType = value; }
        }
    }

    [System.Serializable]
    public struct ANTIEXECUTABLEBLACKLIST
    {
        private string _strDescription;
        private string _strPathName;
        private List<_AE_BLACK_LIST_ITEM> _AEBlackListItems;
        private List<_AE_BLACK_LIST_ITEM> _AEBlackListDLLItems;
        /// <summary>
        /// Same layout as the whitelist constructor: the counts are initial capacities, and a
        /// negative count throws ArgumentOutOfRangeException.
        /// </summary>
        internal ANTIEXECUTABLEBLACKLIST(int i_NoOfBLItems, int i_NoOfBLDLLItems)
        {
            _strDescription = null;
            _strPathName = null;
            _AEBlackListItems = new List<_AE_BLACK_LIST_ITEM>(i_NoOfBLItems);
            _AEBlackListDLLItems = new List<_AE_BLACK_LIST_ITEM>(i_NoOfBLDLLItems);
        }

        public string strDescription
        {
            get { return _strDescription; }
            set { _strDescription = value; }
        }

        public string strPathName
        {
            get { return _strPathName; }
            set { _strPathName = value; }
        }

        /// <summary>
        /// Returns the list itself, so items added through one copy of this struct appear in every
        /// copy that shares it.
        /// </summary>
        public List<_AE_BLACK_LIST_ITEM> AEBlackListItems
        {
            get { return _AEBlackListItems; }
            set { _AEBlackListItems = value; }
        }

        public List<_AE_BLACK_LIST_ITEM> AEBlackListDLLItems
        {
            get { return _AEBlackListDLLItems; }
            set { _AEBlackListDLLItems = value; }
        }
    }

}
