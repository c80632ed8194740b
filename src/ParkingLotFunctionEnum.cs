/*
 * Park modes (none, park or unpark) used by the CTI adapter's single-step transfer to park.
 */
namespace TorneLio
{
    public enum ParkingLotFunctionEnum
    {
        none_,
        park_,
        unpark_
    };
}
