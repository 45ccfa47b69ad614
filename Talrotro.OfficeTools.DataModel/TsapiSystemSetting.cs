/*
 * Two systems numbered from 1: Beta is 1 and Production 2.
 */
namespace Talrotro.OfficeTools.DataModel
{
    public enum TsapiSystemSetting
    {
        Beta = 1,
        Production
    };
}
