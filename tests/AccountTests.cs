using UnityEngine.Driver;
using Xunit;

public class AccountTests
{
    [Fact]
    public void RegisterWithTheTextCodeOpensTheCourseList()
    {
        Player.Fresh();
        using (TestServer server = new TestServer())
        {
            Engine.LoadScene("LoginScene");
            Player.Run(0.2f);
            Player.Click("RegisterOpenBtn");
            Player.Type("PhoneInput", "13800000001");
            Player.Click("Reg_CodeBtn");
            Assert.True(Player.RunUntil(() => server.CodeFor("13800000001") != null));
            Player.Type("AuthCodeInput", "LK2024");
            Player.Type("CodeInput", server.CodeFor("13800000001"));
            Player.Click("RegisterBtn");
            Assert.True(Player.RunUntil(() => Engine.SceneName == "CourseChoiceScene"));
        }
    }
}
