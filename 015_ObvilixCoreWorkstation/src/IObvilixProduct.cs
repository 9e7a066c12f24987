/*
 * Declares the read-only properties a product exposes through WCF, each marked ObvilixProperty,
 * with its getter as the operation.
 */
using System;
using System.ServiceModel;
using Obvilix.Console.Common;

namespace Obvilix.CoreWorkstation
{
    [ServiceContract(Namespace="http://www.vendor.example")]
    public interface IObvilixProduct
    {
        [ObvilixProperty]
        ProductId ProductId { [OperationContract]get;}

        [ObvilixProperty]
        string ProductName { [OperationContract]get; }
        
        /// <summary>
        /// Version, StatusFlags and LicenseExpiryDate set ReportToCore=true; ProductId, ProductName
        /// and ProductCode leave it unset.
        /// </summary>
        [ObvilixProperty(ReportToCore=true)]
        string Version { [OperationContract]get;}
        
        [ObvilixProperty]
        string ProductCode { [OperationContract]get;}

        [ObvilixProperty(ReportToCore=true)]
        int StatusFlags  { [OperationContract]get;}

        [ObvilixProperty(ReportToCore=true)]
        DateTime LicenseExpiryDate
        {
            [OperationContract]
            get;
        }
    }
}
