using System;
using System.Collections.Generic;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// What the report manager keeps of one report: who made it, where it is stored, the files
    /// it shows, the actions it offers and how far it has come. Saved with the report.
    /// </summary>
    [Serializable]
    public class ReportInfo
    {
        public ReportInfo()
        {
            Attributes = new Dictionary<String, String>();
            Actions = new List<ActionId>();
            ReportState = EReportState.NOT_CHECKED_IN;
        }

        /// <param name="generateReportId">true gives the report a new id at once; else the
        /// report manager sets it.</param>
        public ReportInfo(ProductId creator, VersionNumber creatorVersion, bool generateReportId, String displayName, String iconTag, RepositoryLocation repositoryLocation)
            : this()
        {
            Creator = creator;
            CreatorVersion = creatorVersion;
            if (generateReportId)
            {
                ReportId = new ReportId();
            }
            DisplayName = displayName;
            IconTag = iconTag;
            RepositoryLocation = repositoryLocation;
        }

        public ReportId ReportId { get; set; }

        /// <summary>
        /// The product that made the report.
        /// </summary>
        public ProductId Creator { get; set; }

        public VersionNumber CreatorVersion { get; set; }

        public String DisplayName { get; set; }

        /// <summary>
        /// The tag of the icon the console shows for the report.
        /// </summary>
        public String IconTag { get; set; }

        public RepositoryLocation RepositoryLocation { get; set; }

        public EReportState ReportState { get; set; }

        /// <summary>
        /// Where the report's files are while it is checked out.
        /// </summary>
        public String TempDir { get; set; }

        /// <summary>
        /// The file, within the report, that holds its data.
        /// </summary>
        public String RawDataFilename { get; set; }

        /// <summary>
        /// The file, within the report, that the console shows.
        /// </summary>
        public String BaseHtmlFilename { get; set; }

        /// <summary>
        /// True for a report converted from the old report format.
        /// </summary>
        public bool IsUpgraded { get; set; }

        /// <summary>
        /// Named values the report's creator attaches, such as which export formats it allows.
        /// </summary>
        public Dictionary<String, String> Attributes { get; private set; }

        /// <summary>
        /// The actions the console offers on the report.
        /// </summary>
        public List<ActionId> Actions { get; private set; }

        /// <summary>
        /// A copy whose attributes and actions can change without changing this report's.
        /// </summary>
        public ReportInfo Clone()
        {
            ReportInfo copy = (ReportInfo)MemberwiseClone();
            copy.Attributes = new Dictionary<String, String>(Attributes);
            copy.Actions = new List<ActionId>(Actions);
            return copy;
        }
    }
}
