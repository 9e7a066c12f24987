/*
 * Describes the core server's state as a WCF data contract: setup and task progress, database and
 * SQL Server health, certificate identity, installed loadins and the service's binding limits.
 * Several statuses are stored as plain integers and exposed through more than one typed property,
 * some of them serialized under fixed member names, so one value can travel under several names.
 * The constructor's defaults apply only to instances built in code. XmlQuotas carries reader quota
 * settings seeded from XmlDictionaryReaderQuotas.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Common.Services
{
    [DataContract(Namespace = "Obvilix.Services.Data", Name = "CoreStatus")]
    public class CoreStatus
    {
		/// <summary>
		/// The integer fields are the storage, and the typed properties below cast to and from
		/// them, so any enum value round-trips as its number.
		/// </summary>
		[DataMember()]
		private int m_SqlServerStatus;
		[DataMember(Name="CoreDatabaseStatusInt")]
		private Int32 m_CoreDatabaseStatus;
		[DataMember(Name="ReportingDatabaseStatusInt")]
		private Int32 m_ReportingDatabaseStatus;
		[DataMember(Name="MembershipDatabaseStatusInt")]
		private Int32 m_MembershipDatabaseStatus;
		[DataMember(Name="CoreDatabaseVersion")]
		private Int32 m_CoreDatabaseVersion;
		/// <summary>
		/// Exposes m_MembershipDatabaseStatus again under the member name MembershipDatabaseStatus
		/// and the ECoreElementStatus type, so a peer reading that name gets the same number; on
		/// deserialization it writes the same field as MembershipDatabaseStatusInt, so whichever is
		/// read later wins.
		/// </summary>
		[DataMember(Name="MembershipDatabaseStatus")]
        private ECoreElementStatus OldMembershipDatabaseStatus { 
			get { return (ECoreElementStatus) m_MembershipDatabaseStatus; }
			set { m_MembershipDatabaseStatus = (Int32) value; }
		}
		/// <summary>
		/// Follows the same pattern for m_CoreDatabaseStatus under the name
		/// EnterpriceDatabaseStatus, sharing that field with CoreDatabaseStatusInt.
		/// </summary>
		[DataMember(Name="EnterpriceDatabaseStatus")]
		private ECoreElementStatus OldEnterpriceDatabaseStatus { 
			get { return (ECoreElementStatus) m_CoreDatabaseStatus; }
			set { m_CoreDatabaseStatus = (Int32) value; }
		}
        [DataMember]
        public bool IsServerConfigured { get; set; }
        
        [DataMember]
        public bool IsOnline { get; set; }

        [DataMember]
        public ECurrentTaskStatus CurrentTaskStatus { get; set; }
        
        /// <summary>
        /// Sent as a value derived from SqlServerStatus; the empty setter lets
        /// DataContractSerializer accept the member on deserialization, since it needs a setter on
        /// data member properties, and the derived value stays unchanged.
        /// </summary>
        [DataMember]
        public bool IsSqlServerRunning
        {
            get
            {
                return this.SqlServerStatus == ESqlServerStatus.Online;
            }
            set
            { // This property is deprecated, and setting it does nothing.
            }
        }

        [DataMember]
        public String HostName { get; set; }

        [DataMember]
        public ServerId ServerId { get; set; }

        [DataMember]
        public VersionNumber Version { get; set; }

        /// <summary>
        /// We need to indicate to the Console what minimum version of themselves is required
        /// if FA Clients are to work properly.
        /// </summary>
        [DataMember]
        public VersionNumber MinimumConsoleVersion { get; set; }

        [DataMember]
        public bool IsDatabaseConnectionConfigured { get; set; }

        [DataMember]
        public bool HaveFilesToAutoInstall { get; set; }

        /// <summary>
        /// These typed views are not data members; their values travel only through the integer
        /// fields they wrap.
        /// </summary>
        public EDatabaseStatus MembershipDatabaseStatus
        {
            get
            {
                return (EDatabaseStatus)m_MembershipDatabaseStatus;
            }
            set
            {
                m_MembershipDatabaseStatus = (Int32)value;
            }
        }
        public EDatabaseStatus ReportingDatabaseStatus
        {
            get
            {
                return (EDatabaseStatus)m_ReportingDatabaseStatus;
            }
            set
            {
                m_ReportingDatabaseStatus = (Int32)value;
            }
        }
        public EDatabaseStatus EnterpriceDatabaseStatus
        {
            get
            {
                return (EDatabaseStatus)m_CoreDatabaseStatus;
            }
            set
            {
                m_CoreDatabaseStatus = (Int32)value;
            }
        }
        public EDatabaseVersion CoreDatabaseVersion
        {
            get
            {
                return (EDatabaseVersion)m_CoreDatabaseVersion;
            }
            set
            {
                m_CoreDatabaseVersion = (Int32)value;
            }
        }

        /// <summary>
        /// Represents the status of the external instance of SQL Server
        /// </summary>
        [DataMember]
        public ESqlServerStatus SqlServerStatus
        {
            // Reads the same field that is also serialized directly as m_SqlServerStatus, so this
            // status is sent under two member names.
            get
            {
                return (ESqlServerStatus)m_SqlServerStatus;
            }
            set
            {
                m_SqlServerStatus = (Int32)value;
            }
        }

        [DataMember]
        public List<LoadinDescription> Loadins { get; set; }

        [DataMember]
        public String CertificateName { get; set; }

        [DataMember]
        public String CertificateThumbprint { get; set; }

        [DataMember]
        public Int32 ServicePortNo { get; set; }

        [DataMember]
        public bool IsServerAvailable { get; set; }

        [DataMember]
        public Int32 MaxBufferSize { get; set; }

        [DataMember]
        public Int32 MaxBufferPoolSize { get; set; }

        [DataMember]
        public Int32 MaxReceivedMessageSize { get; set; }

        [DataMember]
        public TimeSpan SendTimeout { get; set; }

        [DataMember]
        public TimeSpan ReceiveTimeout { get; set; }

        [DataMember]
        public bool IncludeExceptionDetailsInFaults { get; set; }

        [DataMember]
        public Int32 MaxItemsInObjectGraph { get; set; }

        [DataMember]
        public XmlQuotas XmlQuotas { get; set; }

        /// <summary>
        /// Not a data member, so the receiver recomputes it from the two serialized strings.
        /// </summary>
        public bool IsCertificateInitialized
        {
            get
            {
                // Return true only if a certificate name and non-empty thumbprint have been
                // stored in our service settings.
                if (String.IsNullOrEmpty(this.CertificateName) ||
                    String.IsNullOrEmpty(this.CertificateThumbprint))
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// DataContractSerializer creates instances without running constructors, so these defaults
        /// apply only to objects built in code. A deserialized status holds only what the message
        /// carried; for example, Loadins is null if the message has no list.
        /// </summary>
        public CoreStatus()
        {
            this.IsServerConfigured = false;
            this.IsOnline = false;
            this.CurrentTaskStatus = ECurrentTaskStatus.StartedInitialization;
            this.ServerId = new ServerId();
            this.Version = new VersionNumber("0.0.0.0");
            this.MinimumConsoleVersion = new VersionNumber("0.0.0.0");
            this.IsDatabaseConnectionConfigured = false;
            this.SqlServerStatus = ESqlServerStatus.Unknown;
            this.MembershipDatabaseStatus = EDatabaseStatus.Unknown;
            this.EnterpriceDatabaseStatus = EDatabaseStatus.Unknown;
            this.ReportingDatabaseStatus = EDatabaseStatus.Unknown;
            this.Loadins = new List<LoadinDescription>();
            this.CertificateName = String.Empty;
            this.CertificateThumbprint = String.Empty;
            this.ServicePortNo = 1234;
            this.IsServerAvailable = true;
            this.HaveFilesToAutoInstall = false;

            this.MaxBufferSize = 0;
            this.MaxBufferPoolSize = 0;
            this.MaxReceivedMessageSize = 0;
            this.IncludeExceptionDetailsInFaults = false;
            this.MaxItemsInObjectGraph = 65536;
            this.XmlQuotas = new XmlQuotas();
        }
    }

    /// <summary>
    /// Stores reader quotas as plain integers so they can be saved and sent; the constructor takes
    /// three values from a default XmlDictionaryReaderQuotas and sets MaxDepth and
    /// MaxStringContentLength itself.
    /// </summary>
    public class XmlQuotas : XmlSerializerBase
    {
        public Int32 MaxArrayLength { get; set; }
        public Int32 MaxBytesPerRead { get; set; }
        public Int32 MaxDepth { get; set; }
        public Int32 MaxNameTableCharCount { get; set; }
        public Int32 MaxStringContentLength { get; set; }

        public XmlQuotas()
        {
            System.Xml.XmlDictionaryReaderQuotas quotas = new System.Xml.XmlDictionaryReaderQuotas();
            this.MaxArrayLength = quotas.MaxArrayLength;
            this.MaxBytesPerRead = quotas.MaxBytesPerRead;
            this.MaxDepth = 58;
            this.MaxNameTableCharCount = quotas.MaxNameTableCharCount;
            // 64 * 1024 sets a 65536-character limit on string content.
            this.MaxStringContentLength = 64 * 1024;
        }
    }
}
