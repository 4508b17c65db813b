/*
 * Probes the quarantine by running its "quarinfo" command and writes the outcome to trace output
 * under the QuarWeb category. Errors are logged with short codes, and the boolean result separates
 * only a fatal database exception from every other outcome.
 */
using System;
using System.Diagnostics;
using SelraNix.ML.QSS;
using SelraNix.ML.Quar;

namespace MEC.ML.QuarFilterManager
{
    public class ESEDbInfo
    {

        private const string CATEGORY = "QuarWeb";

        /// <summary>
        /// Returns false only for a fatal JetException; a null result, a non-fatal JetException or
        /// any other exception is logged and still returns true.
        /// </summary>
        public bool GetQuarInfoandTestDB()
        {
            try
            {
                IQuar ObjQuar = null;
                FileLog("_default:Obtaining quar info...");
                object obj = null;
                ObjQuar = Common.GetQuarInstance();
                // obj starts as null so the check below can tell when the command writes no result
                // through the ref argument.
                ObjQuar.ExecCommand("quarinfo", null, null, ref obj);
                if (obj == null)
                {
                    ErrorLog("D8", "Cannot obtain IQuarInfo object");
                }
                else
                {
                    FileLog("_default:Casting IQuarInfo obj...");
                    // This cast throws InvalidCastException for a result that is not IQuarInfo,
                    // and the general catch logs that as D3.
                    IQuarInfo QuarInfoObj = (IQuarInfo)obj;
                    FileLog("_default:GetNumberItems()");
                    FileLog("_default:GetRetentionDays()");
                    FileLog("_default:GetDBSize()");
                    FileLog("_default:GetDriveFreeSpace()");
                    FileLog("_default:Quar info obtained");
                }
            }
            catch (ESE.JetException ese)
            {
                if (ese.Fatal)
                {
                    ErrorLog("D10", "Cannot access the Quarantine Store database. Use a database repair tool (such as esentutl.exe) to repair the database.");                    
                    return false;
                }
                else
                {
                    ErrorLog("D11", ese.Message);
                }
            }
            catch (Exception ex)
            {
                ErrorLog("D3", ex);
            }
            return true;
        }

        private void FileLog(string sMessage)
        {
            Trace.WriteLine(sMessage, CATEGORY);
        }

        private void ErrorLog(string sErrorCode, Exception ex)
        {
            FileLog(String.Format("ERROR[{0}]: {1}", sErrorCode, ex.Message));
        }

        private void ErrorLog(string sErrorCode, string sMessage)
        {
            FileLog(String.Format("ERROR[{0}]: {1}", sErrorCode, sMessage));
        }

    }
}
