/*
 * Sends a PUT that activates the given user's account, passing that user's id. The same user
 * serves as the caller handed to the base and as the subject exposed through User. No result is
 * parsed.
 */
using alroVel.Api;

namespace alroVel.User.Login
{
    public class dravivioApiOperationActivateAccount : dravivioApiOperation
    {
        private dravivioUser _user;
        public dravivioUser User
        {
            get { return _user; }
        }

        public dravivioApiOperationActivateAccount(dravivioUser user)
            : base(user)
        {
            _user = user;
        }

        protected override void SetUpParameters()
        {
            parameters.Add(new QueryParameter("userid", User.Id.ToString()));
        }

        protected override System.Net.Http.HttpMethod HttpMethod { get { return System.Net.Http.HttpMethod.Put; } }
        protected override string MethodUri { get { return @"/user/socials/activateaccount"; } }
       
    }
}
