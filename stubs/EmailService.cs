// Stand-in for the GALREVAN.EmailService library, which can't be had: each mail is delivered as an .eml file
// into the folder EmailService:PickupDirectory of appsettings, in place of an SMTP server.
using System.Net.Mail;
using System.Net.Mime;
using System.Text;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;

namespace GALREVAN.EmailService.Business;

public interface IEmailService
{
    Task<bool> SendEmail(Guid applicationId, string toEmail, string subject, string body);
}

public class PickupEmailService : IEmailService
{
    private readonly string _from;
    private readonly string _pickupDirectory;

    public PickupEmailService(IConfiguration configuration, IWebHostEnvironment environment)
    {
        _from = configuration["EmailService:From"] ?? "helpdesk@localhost";
        _pickupDirectory = Path.Combine(environment.ContentRootPath,
            configuration["EmailService:PickupDirectory"] ?? "mails");
    }

    public async Task<bool> SendEmail(Guid applicationId, string toEmail, string subject, string body)
    {
        Directory.CreateDirectory(_pickupDirectory);
        using var message = new MailMessage(_from, toEmail, subject, body)
        {
            IsBodyHtml = true,
            BodyEncoding = Encoding.UTF8,
            SubjectEncoding = Encoding.UTF8,
            BodyTransferEncoding = TransferEncoding.EightBit
        };
        using var client = new SmtpClient
        {
            DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory,
            PickupDirectoryLocation = _pickupDirectory
        };
        await client.SendMailAsync(message);
        return true;
    }
}
