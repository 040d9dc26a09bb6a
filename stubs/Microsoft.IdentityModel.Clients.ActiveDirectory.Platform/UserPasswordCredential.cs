// Stand-in for ADAL's UserPasswordCredential (Microsoft.IdentityModel.Clients.ActiveDirectory), which the .NET
// build of the served ADAL package leaves out: a user name with its password.
namespace Microsoft.IdentityModel.Clients.ActiveDirectory
{
    public class UserPasswordCredential : UserCredential
    {
        public UserPasswordCredential(string userName, string password) : base(userName) { Password = password; }

        public string Password { get; }
    }
}
