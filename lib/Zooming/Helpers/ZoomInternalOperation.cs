using System.Collections.Generic;
using Zooming.Enums;

namespace Zooming.Helpers
{
    /// <summary>
    /// One zoom step: the mode it was made in and what the view held before it, so that the view
    /// can put it back. The per-channel values are in SubOperations.
    /// </summary>
    public class ZoomInternalOperation
    {
        private readonly List<ZoomInternalSubOperation> _SubOperations = new List<ZoomInternalSubOperation>();

        internal ZoomInternalOperation(ZoomOperationsCollection.ZoomArea area)
        {
            MyArea = area;
        }

        /// <summary>
        /// The view the step was made in.
        /// </summary>
        internal ZoomOperationsCollection.ZoomArea MyArea { get; }

        public ZoomModeTypes ZoomMode { get; set; }

        public double Division1 { get; set; }
        public double Division2 { get; set; }
        public double Position1 { get; set; }
        public double Position2 { get; set; }

        public List<ZoomInternalSubOperation> SubOperations
        {
            get { return _SubOperations; }
        }
    }
}
