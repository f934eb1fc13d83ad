/*
 * Exercises the ticket portal end to end through an in-memory test host and checks redirect
 * targets, rendered HTML and mail files. PortalFactory points the mail pickup directory at a fresh
 * temporary folder, so WaitForMail can check sent mail by polling files in that folder. Most tests
 * share one factory per class, and so one host and one mail folder. Helpers chain a submission to
 * its detail page to recover the ticket code and the hidden ticket id that later posts need.
 * Clients do not follow redirects, so each Location header can be asserted.
 */
using System.Net;
using System.Security.Claims;
using System.Text.RegularExpressions;
using System.Web;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace GALREVAN.PortalModules.Ticket.Tests;

/// <summary>
/// Host factory whose only configuration change is the mail pickup directory.
/// </summary>
public class PortalFactory : WebApplicationFactory<Program>
{
    /// <summary>
    /// Created once per factory instance, so mail from every test in the class piles up here. This
    /// is why WaitForMail filters by recipient and text and counts matches instead of expecting an
    /// empty folder.
    /// </summary>
    public string MailFolder { get; } = Directory.CreateTempSubdirectory().FullName;

    protected override void ConfigureWebHost(IWebHostBuilder builder) =>
        builder.UseSetting("EmailService:PickupDirectory", MailFolder);
}

public class JobTests : IClassFixture<PortalFactory>
{
    private const string EmailService = "c2d775f1-436d-42f2-b61b-53aeeb3da5db";
    private readonly PortalFactory _factory;
    private readonly HttpClient _client;

    public JobTests(PortalFactory factory)
    {
        _factory = factory;
        _client = NewClient();
    }

    /// <summary>
    /// Redirects are left unfollowed so a test can read the Location header of a POST.
    /// </summary>
    private HttpClient NewClient() =>
        _factory.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });

    /// <summary>
    /// Reads the response body, not a Location header: the endpoint answers with the target URL as
    /// text, which callers parse with Code or fetch. The Description is always the prefixed topic.
    /// </summary>
    private static async Task<string> Submit(HttpClient client, string name, string email, string topic,
        string? service = null, params string[] files)
    {
        var form = new MultipartFormDataContent
        {
            { new StringContent(name), "Name" }, { new StringContent(email), "Email" },
            { new StringContent(topic), "Topic" }, { new StringContent("Mô tả " + topic), "Description" }
        };
        if (service != null) form.Add(new StringContent(service), "Service");
        // Every attachment carries the same four bytes. Only the file name differs, and that is
        // all the detail-page assertions look at.
        foreach (var file in files) form.Add(new ByteArrayContent("data"u8.ToArray()), "files", file);
        return await (await client.PostAsync("/Ticket/SubmitFormTicket", form)).Content.ReadAsStringAsync();
    }

    /// <summary>
    /// A dummy scheme and host turn the relative URL into an absolute Uri whose query can be
    /// parsed. For example, "/tao-moi-thanh-cong?code=ABC&amp;email=an%40example.com" yields "ABC".
    /// A URL without a code gives null at runtime despite the operator.
    /// </summary>
    private static string Code(string url) => HttpUtility.ParseQueryString(new Uri("http://x" + url).Query)["code"]!;

    /// <summary>
    /// The optional client lets signed-in clients, which carry their own cookies, reuse the helper.
    /// </summary>
    private async Task<string> Post(string url, Dictionary<string, string> form, HttpClient? client = null) =>
        await (await (client ?? _client).PostAsync(url, new FormUrlEncodedContent(form))).Content.ReadAsStringAsync();

    /// <summary>
    /// Yields null when the response has no Location header.
    /// </summary>
    private async Task<string?> Location(string url, Dictionary<string, string> form) =>
        (await _client.PostAsync(url, new FormUrlEncodedContent(form))).Headers.Location?.OriginalString;

    /// <summary>
    /// Polls up to 100 times at 100 ms, about ten seconds, so mail that appears after the request
    /// returns is still found. With count 2 it waits for a second matching mail but returns the
    /// first one found.
    /// </summary>
    private async Task<string> WaitForMail(string to, string text, int count = 1)
    {
        for (var i = 0; i < 100; i++)
        {
            // Every file is reread on each pass. A mail matches on a "To: " header line for the
            // address plus the text anywhere in the file.
            var mails = Directory.GetFiles(_factory.MailFolder).Select(File.ReadAllText)
                .Where(m => m.Contains("To: " + to) && m.Contains(text)).ToList();
            if (mails.Count >= count) return mails[0];
            await Task.Delay(100);
        }

        throw new TimeoutException($"Fewer than {count} mails to {to} with {text}");
    }

    /// <summary>
    /// Submits as Lan, then scrapes the detail page for the hidden TicketId that the update and
    /// feedback posts require.
    /// </summary>
    private async Task<(string Code, string Id)> NewTicket(string topic)
    {
        var code = Code(await Submit(_client, "Lan", "lan@example.com", topic));
        return (code, await TicketId(code));
    }

    /// <summary>
    /// If the hidden input is missing, the unmatched group yields an empty string rather than
    /// throwing.
    /// </summary>
    private async Task<string> TicketId(string code) =>
        Regex.Match(await _client.GetStringAsync("/chi-tiet-dich-vu?code=" + code),
            "name=\"TicketId\" value=\"([^\"]+)\"").Groups[1].Value;

    [Fact]
    public async Task NewTicketFormShowsServicesProjectsAndError()
    {
        // The error query value is expected to be echoed into the page's error paragraph.
        var page = await _client.GetStringAsync("/tao-moi-ticket?error=Sai");
        Assert.Contains("Hỗ trợ email", page);
        Assert.Contains("Hỗ trợ khách hàng", page);
        Assert.Contains("<p id=\"error\">Sai</p>", page);
    }

    [Fact]
    public async Task SubmittedTicketGetsCodePageQrMailAndFiles()
    {
        // Two attachments: the png is expected to render as an image and the txt as a download
        // link.
        var url = await Submit(_client, "Nguyễn An", "an@example.com", "Máy in hỏng", null, "shot.png", "note.txt");
        Assert.StartsWith("/tao-moi-thanh-cong?code=", url);
        // The address stays URL-encoded in the returned URL, with @ as %40.
        Assert.EndsWith("&email=an%40example.com", url);
        var code = Code(url);

        var success = await _client.GetStringAsync(url);
        Assert.Contains($"<b id=\"code\">{code}</b>", success);
        // The QR code is embedded as a base64 PNG data URI, not linked.
        Assert.Contains("src=\"data:image/png;base64,", success);
        Assert.Contains("Hệ thống đã gửi email thông báo đến bạn", success);

        var mail = await WaitForMail("an@example.com", code);
        Assert.Contains("/chi-tiet-dich-vu?code=" + code, mail);

        var detail = await _client.GetStringAsync("/chi-tiet-dich-vu?code=" + code);
        Assert.Contains("Máy in hỏng", detail);
        Assert.Contains("<b id=\"status\">Chờ xử lý</b>", detail);
        Assert.Contains("Nguyễn An (an@example.com)", detail);
        Assert.Matches("<img src=\"/uploads/[^\"]+/shot.png\"", detail);
        Assert.Matches("<a href=\"/uploads/[^\"]+/note.txt\">note.txt</a>", detail);
        // First log row: Anonymous user, a timestamp, the status field, an empty old value and the
        // initial status.
        Assert.Matches(@"<td>Anonymous</td>\s*<td>[^<]+</td>\s*<td>Trạng thái</td>\s*<td></td>\s*<td>Chờ xử lý</td>", detail);
    }

    /// <summary>
    /// One row per validation rule. Name length 257 is one over the 256 limit, and 3 is a valid
    /// length, so only the email or topic fails in the last rows.
    /// </summary>
    [Theory]
    [InlineData(0, "a@example.com", "Chủ đề", "Họ tên không được để trống!")]
    [InlineData(257, "a@example.com", "Chủ đề", "Họ và tên không quá 256 ký tự")]
    [InlineData(3, "", "Chủ đề", "Email không được để trống!")]
    [InlineData(3, "a@example.com", "", "Chủ đề không được để trống!")]
    public async Task InvalidTicketGoesBackWithItsMessage(int nameLength, string email, string topic, string message)
    {
        // A length of 0 produces an empty name.
        var url = await Submit(_client, new string('A', nameLength), email, topic);
        // A failed submission returns the form URL with its message URL-encoded.
        Assert.Equal("/tao-moi-ticket?error=" + HttpUtility.UrlEncode(message), url);
    }

    [Fact]
    public async Task TicketWithServiceMailsItsSupportAddressAndConfirmationTellsItAgain()
    {
        var code = Code(await Submit(_client, "Hòa", "hoa@example.com", "Không gửi được mail", EmailService));
        var mail = await WaitForMail("email-support@example.com", code);
        Assert.Contains("dịch vụ Hỗ trợ email", mail);
        Assert.Contains("Hòa (hoa@example.com)", mail);

        Assert.Equal("true", await Post("/Ticket/UpdateFormTicket",
            new() { ["TicketId"] = await TicketId(code), ["Name"] = "Hòa", ["Comment"] = "Xong", ["Status"] = "Hoàn thành" }));
        // Confirming the ticket sends a second mail with the code to the same support address, so
        // the count is 2.
        await WaitForMail("email-support@example.com", code, 2);
    }

    [Fact]
    public async Task CheckStatusFormSendsKnownCodesToTheirDetail()
    {
        var (code, _) = await NewTicket("Kiểm tra");
        Assert.Contains("action=\"/Ticket/SubmitCheckStatusForm\"", await _client.GetStringAsync("/kiem-tra-tinh-trang"));
        // A known code redirects straight to its detail page. An empty code goes back to the form
        // with a message.
        Assert.Equal("/chi-tiet-dich-vu?code=" + code,
            await Location("/Ticket/SubmitCheckStatusForm", new() { ["Code"] = code }));
        Assert.Equal("/kiem-tra-tinh-trang?error=" + HttpUtility.UrlEncode("Mã yêu cầu không được để trống!"),
            await Location("/Ticket/SubmitCheckStatusForm", new() { ["Code"] = "" }));
        // For an unknown code, only the text of the page it redirects to is checked, not the
        // target URL.
        var unknown = await Location("/Ticket/SubmitCheckStatusForm", new() { ["Code"] = "KHONG-CO" });
        Assert.Contains("vui lòng nhập lại mã yêu cầu",
            await _client.GetStringAsync(unknown));
    }

    [Fact]
    public async Task PostedMessageIsShownAndEmptyOneIsNotSaved()
    {
        var (code, id) = await NewTicket("Trao đổi");
        var form = new Dictionary<string, string> { ["Id"] = id, ["Code"] = code, ["Name"] = "Lan", ["Content"] = "" };
        // The empty message is posted first; the single list item asserted below proves it was not
        // stored.
        await Post("/Ticket/SubmitPostFeedback", form);
        form["Content"] = "Xin chào bộ phận hỗ trợ";
        Assert.Equal("/chi-tiet-dich-vu?code=" + code, await Location("/Ticket/SubmitPostFeedback", form));

        // Singleline lets the dot span newlines, and the lazy match stops at the first closing
        // list tag.
        var messages = Regex.Match(await _client.GetStringAsync("/chi-tiet-dich-vu?code=" + code),
            "<ul id=\"messages\">(.*?)</ul>", RegexOptions.Singleline).Groups[1].Value;
        Assert.Single(Regex.Matches(messages, "<li>"));
        Assert.Contains("<b>Lan</b>", messages);
        Assert.Contains("Xin chào bộ phận hỗ trợ", messages);
    }

    [Fact]
    public async Task ConfirmationChangesStatusAndLog()
    {
        var (code, id) = await NewTicket("Xác nhận");
        var form = new Dictionary<string, string>
            { ["TicketId"] = id, ["Name"] = "Lan", ["Comment"] = "Đã chạy", ["Status"] = "Hoàn thành" };
        Assert.Equal("true", await Post("/Ticket/UpdateFormTicket", form));
        var detail = await _client.GetStringAsync("/chi-tiet-dich-vu?code=" + code);
        Assert.Contains("<b id=\"status\">Hoàn thành</b>", detail);
        Assert.Contains("Đã chạy", detail);

        // An empty status leaves the current status unchanged while still answering "true".
        form["Status"] = "";
        Assert.Equal("true", await Post("/Ticket/UpdateFormTicket", form));
        Assert.Contains("<b id=\"status\">Hoàn thành</b>", await _client.GetStringAsync("/chi-tiet-dich-vu?code=" + code));

        var log = await Post("/Ticket/RefreshLogDetails", new() { ["objectId"] = id, ["taskCode"] = code });
        // Log rows read as field, old value, new value.
        Assert.Matches(@"<td>Trạng thái</td>\s*<td>Chờ xử lý</td>\s*<td>Hoàn thành</td>", log);

        // This status puts the ticket back to the initial status shown on creation.
        form["Status"] = "Chưa hoàn thành";
        Assert.Equal("true", await Post("/Ticket/UpdateFormTicket", form));
        Assert.Contains("<b id=\"status\">Chờ xử lý</b>", await _client.GetStringAsync("/chi-tiet-dich-vu?code=" + code));

        form["TicketId"] = Guid.NewGuid().ToString();
        // An unknown ticket id answers "false".
        Assert.Equal("false", await Post("/Ticket/UpdateFormTicket", form));
    }

    [Fact]
    public async Task SignedInUserListsOwnHelpdeskTicketsFiveAPage()
    {
        // A separate client keeps this login cookie away from the shared client.
        var client = NewClient();
        await Post("/Home/UserLogin", new() { ["email"] = "binh.tran@example.com" }, client);
        var codes = new List<string>();
        // Six tickets at five per page put five on page 1 and one on page 2. Listed codes must
        // match creation order exactly.
        for (var i = 0; i < 6; i++) codes.Add(Code(await Submit(client, "Bình", "binh.tran@example.com", "Yêu cầu " + i)));
        var service = Code(await Submit(client, "Bình", "binh.tran@example.com", "Dịch vụ", EmailService));
        var others = Code(await Submit(_client, "Lan", "lan@example.com", "Của người khác"));

        var pages = await client.GetStringAsync("/yeu-cau-ho-tro") + await client.GetStringAsync("/yeu-cau-ho-tro?CurrentPage=2");
        var listed = Regex.Matches(pages, @"<a href=""/chi-tiet-dich-vu\?code=([^""]+)"">").Select(m => m.Groups[1].Value);
        Assert.Equal(codes, listed);
        Assert.DoesNotContain(service, pages);
        Assert.DoesNotContain(others, pages);
    }

    [Fact]
    public async Task TenantWithoutTheHelpdeskProjectListsNoTickets()
    {
        // WithWebHostBuilder builds a derived host with the first seeded project's code
        // overridden. A ticket submitted there must not be listed.
        var client = _factory.WithWebHostBuilder(b => b.UseSetting("Seed:Projects:0:Code", "KHAC")).CreateClient();
        await Post("/Home/UserLogin", new() { ["email"] = "an.nguyen@example.com" }, client);
        await Submit(client, "An", "an.nguyen@example.com", "Không có dự án");
        Assert.DoesNotContain("/chi-tiet-dich-vu?code=", await client.GetStringAsync("/yeu-cau-ho-tro"));
    }

    [Fact]
    public async Task UserThatCannotBeFoundGoesToSignIn()
    {
        Assert.Equal("/Home/UserLogin", (await _client.GetAsync("/yeu-cau-ho-tro")).Headers.Location?.OriginalString);
        // The cookie is protected with the app's own cookie ticket format, so it is accepted as
        // valid. It holds only an x-userId claim for a random id. Without a redirect, the list
        // would be served to a user who does not exist.
        var options = _factory.Services.GetRequiredService<IOptionsMonitor<CookieAuthenticationOptions>>()
            .Get(CookieAuthenticationDefaults.AuthenticationScheme);
        var identity = new ClaimsIdentity(new[] { new Claim("x-userId", Guid.NewGuid().ToString()) }, "Cookies");
        var cookie = options.TicketDataFormat.Protect(new AuthenticationTicket(new ClaimsPrincipal(identity), "Cookies"));
        var request = new HttpRequestMessage(HttpMethod.Get, "/yeu-cau-ho-tro");
        // The default cookie name for the Cookies scheme.
        request.Headers.Add("Cookie", ".AspNetCore.Cookies=" + cookie);
        Assert.Equal("/Home/UserLogin", (await _client.SendAsync(request)).Headers.Location?.OriginalString);
    }

    [Fact]
    public async Task SendEmailsMailsTheConfirmationToTheTicketsSenderAndGoesToTheSuccessPage()
    {
        var (code, _) = await NewTicket("Gửi lại mail");
        var location = await Location("/Ticket/SendEmails",
            new() { ["qrModel"] = $"{{\"Code\":\"{code}\",\"Email\":\"resend@example.com\"}}" });
        // The redirect uses the ticket's stored sender address, not the one in the posted JSON,
        // and its query keys are capitalized.
        Assert.Equal($"/tao-moi-thanh-cong?Code={code}&Email=lan@example.com", location);
        // Two matching mails: the original confirmation and the resend.
        Assert.Contains("/chi-tiet-dich-vu?code=" + code, await WaitForMail("lan@example.com", code, 2));

        // These helper action names must not be reachable as routes; each answers 404.
        foreach (var helper in new[] { "/Ticket/HandleSendEmail", "/Ticket/ActionRequest" })
        {
            var response = await _client.PostAsync(helper, new FormUrlEncodedContent(new Dictionary<string, string>
                { ["Email"] = "lan@example.com", ["toEmail"] = "lan@example.com", ["templateEmail"] = "_EmailTemplate.html" }));
            Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
        }
    }
}
