/*
 * Tests ItHelpdeskExtendHelper on three fronts. The first is reading activity-log messages in the
 * form the task service writes, ChangeStatus[old][new] or Create. The second is converting between
 * status numbers, status labels and enum values, with NoStatus as the fallback. The third is
 * deciding when a status row must be appended to a ticket's log history.
 */
using GALREVAN.PortalModules.Ticket.Helper;
using GALREVAN.PortalModules.Ticket.Models;
using GALREVAN.ProjectManagement.Entities.Enums;
using GALREVAN.ProjectManagement.Models;

namespace GALREVAN.PortalModules.Ticket.Tests;

public class HelperRulesTests
{
    [Fact]
    public void GetLogDetailsReadsStatusChangesAndTheCreationEntry()
    {
        // Here 1 and 4 are the integer values of Pending and Finished, in the same form
        // InMemoryTaskService writes when a status changes.
        var change = ItHelpdeskExtendHelper.GetLogDetails("ChangeStatus[1][4]");
        Assert.Equal(("Trạng thái", "Chờ xử lý", "Hoàn thành"), (change.LogType, change.OldDetail, change.NewDetail));

        // A value that is not a number is expected to give three nulls instead of throwing.
        var malformed = ItHelpdeskExtendHelper.GetLogDetails("ChangeStatus[x][4]");
        Assert.Equal((null, null, null), (malformed.LogType, malformed.OldDetail, malformed.NewDetail));

        // The creation entry is expected to have an empty old detail and the Pending label as its
        // new detail.
        var creation = ItHelpdeskExtendHelper.GetLogDetails("Create");
        Assert.Equal(("Trạng thái", "", "Chờ xử lý"), (creation.LogType, creation.OldDetail, creation.NewDetail));
    }

    [Fact]
    public void StatusConversionsFallBackToNoStatus()
    {
        Assert.Equal(PmStatusEnums.NoStatus, ItHelpdeskExtendHelper.GetStatusLog("abc"));
        // The highest defined status is 7, so 42 falls back to NoStatus just as a non-number does.
        Assert.Equal(PmStatusEnums.NoStatus, ItHelpdeskExtendHelper.GetStatusLog("42"));
        Assert.Equal("Chưa xác định", PmStatusEnums.NoStatus.PmStatusEnumToString());
        Assert.Equal(PmStatusEnums.Finished, "Hoàn thành".StringToPmStatusEnum());
        Assert.Equal(PmStatusEnums.Reopen, "Kiểm tra lại".StringToPmStatusEnum());
        // The Pending label is not mapped back to Pending by this conversion; it is expected to
        // give NoStatus.
        Assert.Equal(PmStatusEnums.NoStatus, "Chờ xử lý".StringToPmStatusEnum());
        Assert.Equal(string.Empty, ((DateTime?)null).DateToString());
    }

    [Fact]
    public void PortalUpdateLogStatusAddsTheStatusRowOnlyWhenTheNewestRowLacksIt()
    {
        // Builds a log row at 08:MM on a fixed day, carrying the given status as its new detail.
        LogDetailsModel Row(string status, int minute) => new()
        {
            Detail = new LogDetail { NewDetail = status }, TimeUpdateLog = new DateTime(2026, 1, 1, 8, minute, 0)
        };
        // The task's LastModifiedOnDate is 09:00 on the same day, later than every row.
        LogDetailsViewModel Model(string status, params LogDetailsModel[] rows) => new()
        {
            CurrentStatus = status, DetailsModel = rows.ToList(),
            TaskViewModel = new TaskViewModel { LastModifiedOnDate = new DateTime(2026, 1, 1, 9, 0, 0) }
        };

        // The newest row, at 08:02, holds the Pending label rather than the current status, so
        // exactly one row is expected to be added.
        var added = ItHelpdeskExtendHelper.PortalUpdateLogStatus(new List<LogDetailsModel>(),
            Model("Kiểm tra lại", Row("Kiểm tra lại", 1), Row("Chờ xử lý", 2)));
        Assert.Equal("Kiểm tra lại", Assert.Single(added).Detail.NewDetail);
        // The added row is expected at 02:00, seven hours before the task's 09:00
        // LastModifiedOnDate.
        Assert.Equal(new DateTime(2026, 1, 1, 2, 0, 0), added[0].TimeUpdateLog);

        // Here the newest row already carries the current status, so nothing is added.
        Assert.Empty(ItHelpdeskExtendHelper.PortalUpdateLogStatus(new List<LogDetailsModel>(),
            Model("Hoàn thành", Row("Chờ xử lý", 1), Row("Hoàn thành", 2))));
        // An empty history is also expected to produce no row.
        Assert.Empty(ItHelpdeskExtendHelper.PortalUpdateLogStatus(new List<LogDetailsModel>(), Model("Hoàn thành")));
    }
}
