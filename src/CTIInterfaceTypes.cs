/*
 * Enumerates CTI interface kinds, with None fixed at zero and NotSupported last.
 */
namespace TorneLio
{
    public enum CTIInterfaceTypes { None = 0, Unify, UnifyOSV, Unify4K, NEC, CSTA, NotSupported };

}
