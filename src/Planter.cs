/*
 * Planter keeps the Implement defaults except for a working Width of 40.
 */
namespace Field_Time
{
    internal class Planter : Implement
    {
        public Planter() {
            Width = 40;
        }
    }
}
