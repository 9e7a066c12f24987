/*
 * Carries an EStorageSpaceResult by storing the enum's integer value in HResult and casting it
 * back in ErrorNumber; failedToCreateStorageSpace, for example, is stored as 11. IStorageSpace
 * declares it as the fault for ReserveSpace and ReleaseSpace.
 */
using System;

namespace Obvilix.CoreWorkstation
{
    [Serializable]
    public sealed class StorageSpaceException : Exception
    {
        public EStorageSpaceResult ErrorNumber
        {
            // HResult is int
            get { return (EStorageSpaceResult)this.HResult; }
        }

        public StorageSpaceException(string message, EStorageSpaceResult errorCode)
            : base(message)
        {
            if (message == null)
                throw new ArgumentNullException("message");

            HResult = (int)errorCode;
        }
    }
}
