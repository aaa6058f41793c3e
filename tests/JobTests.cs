using System;
using System.Windows.Forms;
using OpenNETCF.Tapi;
using Xunit;

namespace mPhoneSchedule.Tests
{
    public class JobTests
    {
        [Fact]
        public void StatusShowsTheRadioState()
        {
            using (Phone myPhone = new Phone().Start())
            {
                Assert.Equal("Phone On", myPhone.Text("lblPhoneStatus"));
                Assert.Equal("15 days", myPhone.Text("lblDays"));
                Assert.True(myPhone.Get<Button>("btnPhoneOff").Enabled);
            }
        }
    }
}
