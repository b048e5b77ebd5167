/*
 * Lists the resolution modes; with no explicit values, each int is its position, so TenEightyP is
 * 0 and iPhoneX is 9.
 */
namespace RFServerWrapper
{
    public enum RFServerWrapperOptimizeMode
    {
        RFServerWrapperOptimizeTenEightyP,
        RFServerWrapperOptimizeSevenTwentyP,
        RFServerWrapperOptimizeFourKP,
        RFServerWrapperOptimizeFourThree,
        RFServerWrapperOptimizeiPad,
        RFServerWrapperOptimizeiPhone4cs,
        RFServerWrapperOptimizeiPhone5cs,
        RFServerWrapperOptimizeiPhone6,
        RFServerWrapperOptimizeiPhone6Plus,
        RFServerWrapperOptimizeiPhoneX
    }
}
