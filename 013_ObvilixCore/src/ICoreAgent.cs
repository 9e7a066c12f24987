/*
 * Declares the WCF contracts shared between the agent and its callers. ICoreAgent offers shutdown,
 * restart, Wake-on-LAN relay and configuration get/set, plus read-only machine identity properties
 * marked for reporting to the core. IExtendedReportingService adds server switching to reporting.
 * IWorkstationConfigurationService stores ServiceConfiguration objects under a service name, which
 * is how CoreAgentConfig.CreateFromService reads each feature.
 */
using System;
using System.ServiceModel;
using Obvilix.CoreWorkstation;

namespace Obvilix.Core
{
    /// <summary>
    /// The contract name equals CoreAgentWcfServiceName's value in CoreWorkstationConstants.
    /// </summary>
    [ServiceContract(Namespace = "http://www.obvilix.com", Name = "CoreAgentWcfService")]
    [ObvilixEvent("CoreAgentConfigChangeEvent")]
    public interface ICoreAgent : IObvilixProduct
    {
        [OperationContract(Name = "Shutdown")]
        int Shutdown(bool bForce);

        [OperationContract(Name = "Restart")]
        int Restart(bool bForce);

        /// <summary>
        /// Takes its target list as an XML string and returns an int result code.
        /// </summary>
        [OperationContract(Name = "RelayWOl")]
        int RelayWOl(String targetMachinesInfoXml);

        [OperationContract(Name = "SetConfig")]
        bool SetConfig(CoreAgentConfig agentConfig);

        [OperationContract(Name = "GetConfig")]
        CoreAgentConfig GetConfig();

        [ObvilixProperty(ReportToCore=true)]
        string MachineName
        {
            // OperationContract on the getter alone makes each property a read-only remote
            // operation.
            [OperationContract] get;
        }
        [ObvilixProperty(ReportToCore = true)]
        string DomainDns
        {
            [OperationContract] get;
        }
        [ObvilixProperty(ReportToCore = true)]
        string IpAdapters
        {
            [OperationContract] get;
        }
        [ObvilixProperty(ReportToCore = true)]
        string IpAddresses
        {
            [OperationContract] get;
        }
        [ObvilixProperty(ReportToCore = true)]
        string MacAddresses
        {
            [OperationContract] get;
        }

        [ObvilixProperty(ReportToCore = true)]
        string MachineId
        {
            [OperationContract] get;
        }
        [ObvilixProperty(ReportToCore = true)]
        string MachineNetBiosName
        {
            [OperationContract] get;
        }
        [ObvilixProperty(ReportToCore = true)]
        string OsInfo
        {
            [OperationContract] get;
        }
        [ObvilixProperty(ReportToCore = true)]
        string WorkgroupNetBios
        {
            [OperationContract] get;
        }
        [ObvilixProperty(ReportToCore = true)]
        int WorkstationPort
        {
            [OperationContract] get;
        }
    }

    /// <summary>
    /// Values equal the EWX_ constants, so Reboot | Force = 6 matches EWX_REBOOT | EWX_FORCE. The
    /// type has no Flags attribute, however, so a combined value prints as a number.
    /// </summary>
    public enum ShutdownAction
    {
        Logoff = 0,
        Shutdown = 0x01,
        Reboot = 0x02,
        Force = 0x04,
        PowerOff = 0x08,
    }

    [Flags]
    public enum SwitchServerOptions
    {
        None = 0,
        Force = 1,
    }

    /// <summary>
    /// Its Name, "Reporting", equals ReportingServiceName in CoreWorkstationConstants.
    /// </summary>
    [ServiceContract(Namespace = "http://www.obvilix.com", Name = "Reporting")]
    public interface IExtendedReportingService : IReportingService, IObvilixWorkstationService
    {
        [OperationContract]
        int SwitchServer(String serverAddress, int portNumber, SwitchServerOptions options);
    }

    [ServiceContract(Namespace = "http://www.obvilix.com", Name = "WorkstationConfiguration")]
    [ObvilixEvent("ServiceConfigurationChangedEvent")]
    public interface IWorkstationConfigurationService : IObvilixWorkstationService
    {
        [OperationContract]
        ServiceConfiguration GetConfiguration(String serviceName);

        [OperationContract]
        void SetConfiguration(String serviceName, ServiceConfiguration configuration);

        [OperationContract]
        void RemoveConfiguration(String serviceName);
    }
}
