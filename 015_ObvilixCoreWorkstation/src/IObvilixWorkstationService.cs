namespace Obvilix.CoreWorkstation
{
    /// <summary>
    /// Marks a workstation service contract. WcfProvider gives an address to any type that
    /// implements it (CanGenerateAddress); the address and name come from the contract's own
    /// ServiceContract attribute, so this base carries none and WcfServiceInfo never takes it
    /// for the contract.
    /// </summary>
    public interface IObvilixWorkstationService
    {
    }
}
