/*
 * Extension and static helpers that map PmStatusEnums values to the display strings in the
 * constants below, format dates, read claims and build status log entries. GetLogDetails parses a
 * raw log string, turns its numeric status codes into enum values with GetStatusLog, then into
 * text with PmStatusEnumToString. PortalUpdateLogStatus appends a synthetic status entry when the
 * current status is Finished or Reopen but the newest log entry does not show it yet.
 * StringToPmStatusEnum recognises only the Finished and Reopen strings, so it is not a full
 * inverse of PmStatusEnumToString.
 */
using GALREVAN.ProjectManagement.Entities.Enums;
using System.Security.Claims;
using System.Text.RegularExpressions;
using GALREVAN.PortalModules.Ticket.Models;

namespace GALREVAN.PortalModules.Ticket.Helper
{
    public static class ItHelpdeskExtendHelper
    {



        /// <summary>
        /// PmStatusEnumToString returns these constants, and StringToPmStatusEnum and
        /// PortalUpdateLogStatus compare against them, so editing one changes all those matches.
        /// </summary>
        public const string Resolve = "Chờ kiểm tra";
        public const string Reopen = "Kiểm tra lại";
        public const string Finished = "Hoàn thành";
        public const string Unfinished = "Chưa hoàn thành";
        public const string TaskType = "it-helpdesk-service";
        public const string WaitForProgress = "Chờ xử lý";

        /// <summary>
        /// Null gives an empty string; otherwise the format is day, month, four-digit year, then
        /// 24-hour hour and minute.
        /// </summary>
        public static string DateToString(this DateTime? dateTime)
        {
            if (!dateTime.HasValue)
                return string.Empty;

            return dateTime?.ToString("dd/MM/yyyy HH:mm");
        }

        public static string PmStatusEnumToString(this PmStatusEnums status)
        {
            // Any value not listed, including NoStatus, falls to the default text.
            return status switch
            {
                PmStatusEnums.Pending => WaitForProgress,
                PmStatusEnums.Working => "Đang xử lý",
                PmStatusEnums.Resolved => Resolve,
                PmStatusEnums.Finished => Finished,
                PmStatusEnums.Reopen => Reopen,
                PmStatusEnums.OnHold => "Tạm hoãn",
                PmStatusEnums.Cancelled => "Hủy bỏ",
                _ => "Chưa xác định"
            };
        }

        /// <summary>
        /// Appends to the finalListLog it was given and returns that same list. An entry is added
        /// only when DetailsModel is non-empty and its newest entry by TimeUpdateLog does not
        /// already have the current status as NewDetail. In that case
        /// TaskViewModel.LastModifiedOnDate must have a value, and the entry's time is that value
        /// minus seven hours.
        /// </summary>
        public static List<LogDetailsModel> PortalUpdateLogStatus(List<LogDetailsModel> finalListLog, LogDetailsViewModel logDetailsViewModel)
        {
            if (logDetailsViewModel.CurrentStatus == Finished && logDetailsViewModel.DetailsModel.Any())
            {
                var lastLog = logDetailsViewModel.DetailsModel.OrderByDescending(m => m.TimeUpdateLog).FirstOrDefault();

                if (lastLog?.Detail.NewDetail != Finished)
                {
                    finalListLog.Add(new LogDetailsModel
                    {
                        Detail = new LogDetail()
                        {
                            LogType = "Trạng thái",
                            NewDetail = Finished,
                        },
                        TimeUpdateLog = logDetailsViewModel.TaskViewModel.LastModifiedOnDate.Value.AddHours(-7)
                    });
                }
            }

            // This branch and the Finished branch never both run, because CurrentStatus holds a
            // single string.
            if (logDetailsViewModel.CurrentStatus == Reopen && logDetailsViewModel.DetailsModel.Any())
            {
                var lastLog = logDetailsViewModel.DetailsModel.OrderByDescending(m => m.TimeUpdateLog).FirstOrDefault();
                if (lastLog?.Detail.NewDetail != Reopen)
                {
                    finalListLog.Add(new LogDetailsModel
                    {
                        Detail = new LogDetail()
                        {
                            LogType = "Trạng thái",
                            NewDetail = Reopen,
                        },
                        TimeUpdateLog = logDetailsViewModel.TaskViewModel.LastModifiedOnDate.Value.AddHours(-7)
                    });
                }
            }
            return finalListLog;
        }

        public static PmStatusEnums StringToPmStatusEnum(this string status)
        {
            // Every other string gives NoStatus, including the other status texts that
            // PmStatusEnumToString produces.
            switch (status)
            {
                case Finished:
                    return PmStatusEnums.Finished;
                case Reopen:
                    return PmStatusEnums.Reopen;
                default:
                    return PmStatusEnums.NoStatus;
            }
        }

        /// <summary>
        /// Takes the first claim whose type equals key; a missing claim and an empty value both
        /// give defaultValue.
        /// </summary>
        public static string GetClaimValue(ClaimsPrincipal user, string key, string defaultValue = "")
        {
            var value = user.Claims.FirstOrDefault(x => x.Type == key)?.Value;
            if (string.IsNullOrEmpty(value)) value = defaultValue;
            return value;
        }

        /// <summary>
        /// Input without the ChangeStatus marker is treated as the first entry, with an empty old
        /// value and WaitForProgress as the new value. Input that has the marker but not the two
        /// bracketed numbers leaves all three fields null.
        /// </summary>
        public static LogDetail GetLogDetails(string input)
        {
            var logDetail = new LogDetail();

            // Define the regex pattern to match the numbers within the Change status [X] [Y]
            // segment and extract them as capture groups.
            if (input.Contains("ChangeStatus"))
            {
                var pattern = @"ChangeStatus\[(\d+)\]\[(\d+)\]";
                var match = Regex.Match(input, pattern);

                // Check if there is a match and take the captured values
                if (match.Success)
                {
                    logDetail.LogType = "Trạng thái";
                    // Group 1 is the old status code and group 2 the new one; for example,
                    // ChangeStatus[3][5] gives codes 3 and 5, and each is mapped to text.
                    logDetail.OldDetail = GetStatusLog(match.Groups[1].Value).PmStatusEnumToString();
                    logDetail.NewDetail = GetStatusLog(match.Groups[2].Value).PmStatusEnumToString();
                }
            }
            else
            {
                logDetail.LogType = "Trạng thái";
                logDetail.OldDetail = "";
                logDetail.NewDetail = WaitForProgress;
            }

            return logDetail;
        }

        public static PmStatusEnums GetStatusLog(string input)
        {
            // Input that is not an integer, or is an integer not defined in PmStatusEnums, yields
            // the value 0.
            if (int.TryParse(input, out int value))
            {
                // Check if the value is a defined status
                if (Enum.IsDefined(typeof(PmStatusEnums), value))
                {
                    return (PmStatusEnums)value;
                }
            }

            return 0;
        }
    }
}
