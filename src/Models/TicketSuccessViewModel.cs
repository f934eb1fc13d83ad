/*
 * Holds a code, a QR image URL string and a QrDataModel.
 */
namespace GALREVAN.PortalModules.Ticket.Models
{
    public class TicketSuccessViewModel
    {

        public string Code { get; set; }
        public string QRImageURL { get; set; }

        public QrDataModel QrDataModel { get; set; }
    }
}
