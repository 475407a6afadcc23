/*
 * Adds read-only display strings to the backend customer record: the default car's brand and
 * model, a name that switches to the organization name for organization customers, and a localized
 * sex label. Each getter recomputes its value from the inherited data on every read.
 */
using Norrivio.Chargers.BackendCommon;

namespace LanreDex.Models
{
    public class Customer:CustomerData
    {
        public string MainCarNameAndBrand
        {
            get
            {
                // The main car is the first car whose Id equals DefaultCarId. When no car matches,
                // a single space is returned instead of an empty string.
                var mainCar = Cars.Find(car => car.Id == DefaultCarId);

                if (mainCar != null)
                {
                    return $"{mainCar.Brand} {mainCar.Model}";
                }
                else
                    return $" ";
            }
        }

        public string FullName
        {
            get
            {
                // CustomerType is a string, so it is compared with the enum member's name. Only an
                // exact match on that name selects the organization branch.
                if (CustomerType == CustomerTypeEnum.Organization.ToString())
                {
                    return OrganizationName;
                }
                else
                {
                    return $"{FirstName} {LastName}";
                }
            }
        }


        public string SexStr
        {
            get
            {
                if (CustomerType == CustomerTypeEnum.Organization.ToString())
                {
                    return string.Empty;
                }
                else
                {
                    // Sex is compared with true and false separately, so a value that is neither
                    // gives an empty label, as organizations always do.
                    if (Sex == true)
                    {
                        return Res.PersonalDataResource.Male;
                    }
                    else if (Sex == false)
                    {
                        return Res.PersonalDataResource.Female;
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
            }
        }
        
    }
}
