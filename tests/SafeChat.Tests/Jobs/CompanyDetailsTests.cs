// The case list's "Company Details" shows the signed-in firm's details from the server, through the app on the device stand-in.
using System;
using System.Linq;
using Xunit;

namespace SafeChat.Tests.Jobs
{
    [Collection("Device")]
    public class CompanyDetailsTests : IDisposable
    {
        public void Dispose() => Walk.SignOut();

        [Fact]
        public void CaseListOpensTheSignedInFirmsDetails()
        {
            var device = Walk.SignIn("acme");
            device.Tap("companyBtn");
            Assert.True(device.WaitFor("== CompanyDetailsActivity =="), device.Screen());
            Assert.Equal(new[] { "Acme Legal LLP", "P_acme", "Wile E. Coyote", "020 7946 0999", "help@acme.example.com" }, new[] { "nameTextView", "dbpointerTextView", "contactNameTextView", "phoneTextView", "emailTextView" }
                .Select(id => device.FindView(id).StandInText));
        }
    }
}
