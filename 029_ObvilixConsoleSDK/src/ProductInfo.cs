using System;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Name, version and release of a product a loadin brings, and the console versions it runs
    /// in.
    /// </summary>
    [Serializable]
    public class ProductInfo
    {
        public ProductInfo(ProductId productId, string displayName, EReleaseType releaseType, DateTime releaseDate,
            VersionNumber version, VersionNumber maximumConsoleVersion, VersionNumber minimumConsoleVersion,
            string obvilixLabsId, string description, string iconPath, string workstationProductName)
        {
            ProductId = productId;
            DisplayName = displayName;
            ReleaseType = releaseType;
            ReleaseDate = releaseDate;
            Version = version;
            MaximumConsoleVersion = maximumConsoleVersion;
            MinimumConsoleVersion = minimumConsoleVersion;
            ObvilixLabsId = obvilixLabsId;
            Description = description;
            IconPath = iconPath;
            WorkstationProductName = workstationProductName;
        }

        public ProductId ProductId { get; private set; }
        public string DisplayName { get; private set; }
        public EReleaseType ReleaseType { get; private set; }
        public DateTime ReleaseDate { get; private set; }
        public VersionNumber Version { get; private set; }
        public VersionNumber MaximumConsoleVersion { get; private set; }
        public VersionNumber MinimumConsoleVersion { get; private set; }
        public string ObvilixLabsId { get; private set; }
        public string Description { get; private set; }
        public string IconPath { get; private set; }
        public string WorkstationProductName { get; private set; }
        public string Motto { get; private set; }

        public void SetMotto(string motto)
        {
            Motto = motto;
        }
    }
}
