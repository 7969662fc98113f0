/*
 * Apartment types; Settings stores the chosen member's name, defaulting to T2.
 */
namespace Telnorex.Models
{
    public enum ApartmentTypes
    {
        T2,
        T3, 
        T4
    }

}
