using Microsoft.Web.WebView2.WinForms;

namespace Field_Time.Tests
{
    public class MainFormTests
    {
        [Fact]
        public void StartsOnAFreshTrialAndShowsTheDaysLeft()
        {
            TestApp.Reset();
            using (var form = new MainForm())
            {
                form.Show();
                Assert.Contains("180 days left", form.Text);
                Assert.True(File.Exists(TestApp.TrialFile));
            }
        }

        [Fact]
        public void AnExpiredTrialIsToldAndTheWindowDoesNotOpen()
        {
            TestApp.Reset();
            File.WriteAllText(TestApp.TrialFile, DateTime.Now.AddDays(-181).ToString("yyyy-MM-dd"));
            using (var answers = new ModalAnswers(DialogResult.OK))
            using (var form = new MainForm())
            {
                form.Show();
                Assert.Equal(new[] { "Trial Expired" }, answers.Captions);
                Assert.False(form.Visible);
                Assert.Null(TestApp.Get<DataManager>(form, "dataManager"));
            }
        }
    }
}
