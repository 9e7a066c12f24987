/*
 * Exception with no data of its own, built only with the parameterless constructor.
 */
using System;
namespace Obvilix.Console.MMC {
  public class ServerNotAvailableException : Exception {

    #region construction 
	
    public ServerNotAvailableException () {
        
    }

    #endregion 
  }
}
