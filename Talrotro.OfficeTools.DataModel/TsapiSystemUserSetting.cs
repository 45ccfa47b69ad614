/*
 * A yes/no setting, with No as 0 and Yes as 1.
 */
namespace Talrotro.OfficeTools.DataModel
{
	public enum TsapiSystemUserSetting
	{
		No = 0,
		Yes
	}
}
