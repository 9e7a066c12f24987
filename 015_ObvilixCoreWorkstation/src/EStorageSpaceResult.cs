/*
 * Lists the outcome codes for storage space and media operations, numbered implicitly from 0 in
 * declaration order, so storageSpaceIsCreating is 0, success is 10 and notAStorageSpace is 18.
 */
namespace Obvilix.CoreWorkstation
{
    public enum EStorageSpaceResult
    {
        #region success results

        storageSpaceIsCreating,
        storageSpaceIsFormatting,
        storageSpaceIsReady,
        storageSpaceRequiresReboot,
        storageSpaceRequiresFormatting,
        storageSpaceDoesNotExist,
        storageSpaceAlreadyExist,
        storageSpaceStatusUnknown,
        mediaIsReady,
        mediaRequiresFormatting,
        success,
        #endregion success results

        #region error/failure results
        /// <summary>
        /// StorageSpaceException stores these values as integers in HResult, so inserting or
        /// reordering members changes which name an existing number maps back to.
        /// </summary>
        failedToCreateStorageSpace,
        failedToCreateStorageSpaceDueToInsufficientSpace,
        failedToRemoveStorageSpace,
        failedToFormatStorageSpace,
        failedToRetrieveStorageSpacePath,
        failedToRetrieveStorageSpaceRoot,
        failed,
        notAStorageSpace,
        #endregion error/failure results
    }

}
