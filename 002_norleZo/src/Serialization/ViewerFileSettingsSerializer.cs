/*
 * Copies settings from a deserialized instance into the live managers: inputs first, then the
 * third-phase operations data. A null source does nothing, and any exception is written to the
 * error log rather than propagated.
 */
using norleZo.Inputs;
using norleZo.Operations;
using System;

namespace norleZo.Serialization
{
    [Serializable]
    public class ViewerFileSettingsSerializer
    {
        public InputsManager MyInputsManager { get; set; }
        public OperationsManager MyOperationsManager { get; set; }

        public void DeSerialize(ViewerFileSettingsSerializer source)
        {
            try
            {
                if (source == null)
                    return;                

                // Both managers must already be set on this instance, since the source's values
                // are handed to them.
                MyInputsManager.DeSerialize(source.MyInputsManager);
                MyOperationsManager.DeserializeThirdPhases(source.MyOperationsManager);
            }
            catch (Exception sse)
            {
                GeneralItems.Classes.ErrorFileStream.Write(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, sse);
            }
        }
    }
}
