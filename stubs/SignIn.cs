// Sign-in stand-in: stands in for the portal's sign-in service, which can't be had. No password is asked:
// the seeded user with the given email is signed in by cookie, with the claim "x-userId".
using System.Net;
using System.Security.Claims;
using GALREVAN.Identity.Business;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Mvc;

namespace GALREVAN.Identity.Controllers;

public class HomeController : Controller
{
    private readonly InMemoryUserService _userService;

    public HomeController(InMemoryUserService userService)
    {
        _userService = userService;
    }

    [HttpGet]
    public IActionResult UserLogin() => LoginForm("");

    [HttpPost]
    public async Task<IActionResult> UserLogin(string email)
    {
        var user = _userService.FindByEmail(email);
        if (user == null)
        {
            return LoginForm("Không tìm thấy tài khoản với email này.");
        }

        var identity = new ClaimsIdentity(new[]
        {
            new Claim("x-userId", user.Id.ToString()),
            new Claim(ClaimTypes.Name, user.UserName ?? "")
        }, CookieAuthenticationDefaults.AuthenticationScheme);
        await HttpContext.SignInAsync(new ClaimsPrincipal(identity));
        return LocalRedirect("/yeu-cau-ho-tro");
    }

    private ContentResult LoginForm(string message) => Content(
        "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>Đăng nhập</title></head><body>" +
        $"<p>{WebUtility.HtmlEncode(message)}</p>" +
        "<form method=\"post\" action=\"/Home/UserLogin\"><input name=\"email\" type=\"email\" placeholder=\"Email\">" +
        "<button type=\"submit\">Đăng nhập</button></form></body></html>", "text/html; charset=utf-8");
}
