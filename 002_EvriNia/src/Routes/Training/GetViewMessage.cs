/*
 * Defines two view-state messages: an empty one that asks for the current view, and one that
 * carries the shared view settings plus whether the training can currently be paused.
 */
namespace EvriNia.Routes.Training
{
    public class GetViewMessage
    {
        public GetViewMessage()
        {
        }
    }

    public class ViewChangedMessage : ViewMessageBase
    {
        #region Variables
        /// <summary>
        /// Set once in the constructor and exposed only through a getter;
        /// TrainingMenuViewModel.Handle copies it into its own CanPause.
        /// </summary>
        private readonly bool _canPause;
        #endregion

        #region Properties
        public bool CanPause
        {
            get { return _canPause; }
        }
        #endregion

        #region Fields
        #endregion

        #region Constructor
        public ViewChangedMessage(EvriNia.Training.TrainingViewMode mode, DetailType detail, bool showMiniGraph, bool showElevation, bool canPause)
            : base(mode, detail, showMiniGraph, showElevation)
        {
            _canPause = canPause;
        }
        #endregion
    }
}
