/*
 * Declares an empty test class with only a default constructor.
 */
namespace G7101A
{
    class IRPAirPumpTest
    {
        public IRPAirPumpTest()
        {
        }
    }
}
