namespace EvriNia.Routes.Messages {
    /// <summary>
    /// Object used to transport request about starting a route training, race true or false.
    /// </summary>
    public class StartRouteTrainingRequest
    {
        public bool Race { get; private set; }

        public StartRouteTrainingRequest(bool race)
        {
            this.Race = race;
        }
    }
}
