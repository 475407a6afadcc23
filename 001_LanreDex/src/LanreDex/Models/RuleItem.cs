/*
 * Adds view properties to a PriceItem tariff rule: whether it has weekdays, its hour range as
 * text, and a bottom margin. The setters are empty, so assignments are ignored and every value
 * derives from Hours and DaysOfWeek.
 */
using Norrivio.Chargers.BackendCommon;
using System;
using Xamarin.Forms;

namespace LanreDex.Models
{
    public class RuleItem: PriceItem
    {
        public bool IsExistDays { get=> DaysOfWeek!=null;
            set
            {
            }
        }

        /// <summary>
        /// Gives the raw From hour through ToString, with no time formatting.
        /// </summary>
        public string ConvertTimeInterval { get => Hours.From.ToString();
            set
            {
            }
        } // Інтервал часу
        /// <summary>
        /// The hour count is added to today's midnight and formatted as "H:mm" without a leading
        /// zero. For example, 7 gives "7:00".
        /// </summary>
        public string ConvertTimeIntervalFrom { get => DateTime.Today.AddHours(Hours.From).ToString("H:mm");
            set
            {
            }
        } // Інтервал часу
        /// <summary>
        /// Because the hours are added to midnight, a To value of 24 rolls over to the next day and
        /// shows "0:00".
        /// </summary>
        public string ConvertTimeIntervalTo { get => DateTime.Today.AddHours(Hours.To).ToString("H:mm");
            set
            {
            }
        } // Інтервал часу

        /// <summary>
        /// Rules that list weekdays get 20 units of bottom spacing; the others get 5.
        /// </summary>
        public Thickness MarginIrem { get
            {
                if(DaysOfWeek!=null)
                {
                    return new Thickness(0,0,0,20);
                }
                else
                {
                    return new Thickness(0, 0, 0, 5);
                }
            }
            set
            {
            }
        }
    }
}
