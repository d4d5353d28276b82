/*
 * Battery states run from 0 to 6. The last five names are aliases of earlier values.
 */
namespace Gaming.API.Shared
{
	public enum BatteryStatus
	{
		Invalid = 0,
		BattOk = 1,
		Lowbat = 2,
		Shutdown = 3,
		Complete = 4,
		Charging = 5,
		Error = 6,
		Unknown = Invalid,
		NotCharging = BattOk,
		Low = Lowbat,
		Empty = Shutdown,
		Full = Complete
	}
}
