/*
 * Has no members; the example passes a new instance to the O365_Lib constructor.
 */
namespace access_o365
{
    public class AccessParameters
    {
    }
}
