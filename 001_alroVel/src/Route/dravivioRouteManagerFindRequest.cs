namespace alroVel.Route
{
    /// <summary>
    /// Find request of the older list model: favourites are the category with id 3, premium routes
    /// are searched by their certification.
    /// </summary>
    public class dravivioRouteManagerFindRequest : dravivioRouteFindRequest
    {
        public bool Favourite
        {
            get { return CategoryId == 3; }
            set { if (value) CategoryId = 3; }
        }

        public bool Premium { get; set; }
    }
}
