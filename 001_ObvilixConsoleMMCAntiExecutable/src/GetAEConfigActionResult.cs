/*
 * Load-in result that also carries an anti-executable configuration, which Clone passes on through
 * the copy constructor.
 */
using System;

namespace Obvilix.Console.MMC.AntiExecutable
{
    [Serializable()]
    public class GetAEConfigActionResult : AELoadinActionResult
    {
        public AEConfiguration m_AEConfiguration;
        public GetAEConfigActionResult( GetAEConfigActionResult src ) : base(src) { m_AEConfiguration = src.m_AEConfiguration; }

        public GetAEConfigActionResult(EAELoadinActionFailureCode resultCode) : base(resultCode)
        { 
            // Even a failure result gets a new configuration instead of null.
            m_AEConfiguration = new AEConfiguration();
        }

        public override Obvilix.Console.SDK.TaskActionResult Clone()
        { return new GetAEConfigActionResult( this ); }

    }
}
