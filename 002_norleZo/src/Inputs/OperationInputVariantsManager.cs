/*
 * Keeps one OperationInputVariant per distinct set of input rate-and-offset pairs, so operations
 * with matching sets share one spatial evaluation per round; a variant is dropped once its last
 * operation leaves.
 */
using norleZo.Operations;
using System.Collections.Generic;

namespace norleZo.Inputs
{
    public class OperationInputVariantsManager
    {
        List<OperationInputVariant> allVariants = new List<OperationInputVariant>();

        /// <summary>
        /// The first existing variant whose pair set matches is reused, otherwise a new one is
        /// built from the operation's inputs; either way the operation is registered, which also
        /// sets its MyInputVariant.
        /// </summary>
        public OperationInputVariant GetVariant(Operation sender)
        {
            OperationInputVariant variant = null;
            for (int i = 0; i < allVariants.Count; i++)
            {
                if (allVariants[i].IsEqual(sender.AllInputs))
                {
                    variant = allVariants[i];
                    variant.RegisterUser(sender);
                    break;
                }
            }
            if (variant == null)
            {
                variant = new OperationInputVariant(sender.AllInputs);
                variant.RegisterUser(sender);
                allVariants.Add(variant);
            }
            return variant;
        }

        public void LeaveVariant(Operation sender)
        {
            if (sender.MyInputVariant != null)
            {
                OperationInputVariant myVariant = sender.MyInputVariant;
                bool noUsersLeft = myVariant.UnregisterObject(sender);
                // The variant goes once no operation uses it any more.
                if (noUsersLeft)
                {
                    allVariants.Remove(myVariant);
                }
            }
        }

        /// <summary>
        /// Runs before each spatial round so every shared variant recomputes once instead of
        /// returning the previous round's result.
        /// </summary>
        public void RegisterSpatialRestart()
        {
            for (int i = 0; i < allVariants.Count; i++)
            {
                allVariants[i].RegisterSpatialRestart();
            }
        }
    }
}
