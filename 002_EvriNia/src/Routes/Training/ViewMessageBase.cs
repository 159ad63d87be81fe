/*
 * Holds the four view settings shared by the view messages: mode, detail type, and the mini-graph
 * and elevation flags. They are fixed in the constructor and exposed only through getters, so
 * receivers cannot change a published message.
 */
using EvriNia.Training;

namespace EvriNia.Routes.Training
{
    public abstract class ViewMessageBase
    {
        #region Variables
        private readonly TrainingViewMode _mode;
        private readonly DetailType _detail;
        private readonly bool _showMiniGraph;
        private readonly bool _showElevation;
        #endregion

        #region Properties
        public TrainingViewMode Mode
        {
            get
            {
                return _mode;
            }
        }

        public DetailType Detail
        {
            get
            {
                return _detail;
            }
        }

        public bool ShowMiniGraph
        {
            get
            {
                return _showMiniGraph;
            }
        }

        public bool ShowElevation
        {
            get
            {
                return _showElevation;
            }
        }
        #endregion

        #region Fields
        #endregion

        #region Constructor
        /// <summary>
        /// Subclasses pass all four values straight through; ViewChangedMessage adds a pause flag,
        /// and SetViewMessage adds nothing.
        /// </summary>
        public ViewMessageBase(TrainingViewMode mode, DetailType detail, bool showMiniGraph, bool showElevation)
        {
            _mode = mode;
            _detail = detail;
            _showMiniGraph = showMiniGraph;
            _showElevation = showElevation;
        }
        #endregion
    }
}
