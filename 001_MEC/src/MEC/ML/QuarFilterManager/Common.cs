/*
 * Provides static helpers: two return quarantine interfaces through a new RemotingActivator on
 * each call, and one recognizes four fixed folder IDs.
 */
using System;
using MEC.RemotingActivator;

namespace MEC.ML.QuarFilterManager
{
    public class Common
    {
        public static SelraNix.ML.QSS.IQuarantineStore GetQuarantineStoreInstance()
        {
            RemotingActivator.RemotingActivator remoAct = new RemotingActivator.RemotingActivator();
            // The activator is asked by interface type, and the explicit cast below throws
            // InvalidCastException if the returned object does not implement that interface.
            object obj = remoAct.GetObject(typeof(SelraNix.ML.QSS.IQuarantineStore));
            SelraNix.ML.QSS.IQuarantineStore quarStore = (SelraNix.ML.QSS.IQuarantineStore)obj;
            return quarStore;
        }
        public static SelraNix.ML.Quar.IQuar GetQuarInstance()
        {
            RemotingActivator.RemotingActivator remoAct = new RemotingActivator.RemotingActivator();
            object obj = remoAct.GetObject(typeof(SelraNix.ML.Quar.IQuar));
            SelraNix.ML.Quar.IQuar quar = (SelraNix.ML.Quar.IQuar)obj;
            return quar;
        }

        public static bool isSpecialFolderCase(String folderID)
        {
            bool status = false;
            // The comparison is exact and case-sensitive, so "Today" yields false, and a null ID
            // also yields false.
            if ( (folderID == "today") || (folderID == "yesterday") || (folderID == "thisweek") || (folderID == "allitems") )
            {
                status = true;
            }else
            {
                status = false;
            }
            return status;
        }
    }
}
