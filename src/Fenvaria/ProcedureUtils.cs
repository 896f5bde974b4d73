/*
 * Runs func once after time seconds, using a wait procedure started on the default manager.
 */
using UnityEngine;


namespace Fenvaria
{
    public static class ProcedureUtils
    {
        public static void Delay(float time, System.Action func)
        {
            var proc = new ProcedureWaitForSeconds(time);

            proc.finished += (obj) => 
            {
                func();
            };

            proc.Start();
        }
    }
}
