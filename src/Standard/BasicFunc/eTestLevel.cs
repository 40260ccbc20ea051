/*
 * Three test levels numbered 0 to 2; BasicTest is the default value.
 */
namespace CALROREX
{
    namespace Standard
    {
        namespace BasicFunc
        {
            public enum eTestLevel
            {
                BasicTest,
                ExtentedTest,
                FullTest
            }
        }
    }
}
