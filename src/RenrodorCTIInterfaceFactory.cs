/*
 * Turns a CTIInterfaceTypes value into a newly constructed adapter exposed as
 * IRenrodorCTIInterface, logging each request at debug level; every supported value builds a
 * separate instance per call.
 */
using System;
using System.Windows.Forms;
using System.Reflection;
using log4net;

namespace TorneLio{
    public class RenrodorCTIInterfaceFactory<T>
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static IRenrodorCTIInterface Create(CTIInterfaceTypes Type)
        {
            log.Debug(string.Format("Create(interface={0})", Type.ToString()));

            switch (Type)
            {
                case CTIInterfaceTypes.NEC:
                    return new RenrodorNECCTIAdapter();
                case CTIInterfaceTypes.Unify:
                    return new RenrodorUnifyCTIAdapter();
                case CTIInterfaceTypes.UnifyOSV:
                    return new RenrodorUnifyOSVCTIAdapter();
                case CTIInterfaceTypes.Unify4K:
                    return new RenrodorUnify4KCTIAdapter();
                case CTIInterfaceTypes.CSTA:
                    return new RenrodorCSTACTIAdapter();
                // None yields null after an error log rather than an exception, so callers must
                // check the result before using it.
                case CTIInterfaceTypes.None:
                    log.Error("Create: CTI interface is not defined.");
                    return null;
                // Any other value, such as an enum member without a case here or a cast integer,
                // is logged as fatal and throws NotSupportedException.
                default:
                    log.Fatal(string.Format("Create: CTI interface type {0} is not supported", Type.ToString()));
                    throw new NotSupportedException("invalid CTI adapter");
            }
        }
    }
}
