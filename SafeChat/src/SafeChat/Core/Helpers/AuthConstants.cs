/*
 * Environment names and database pointers used by login; the Sales and Office pointers are
 * lowercase because the login code compares them to lowercased input.
 */
namespace SafeChat.Core.Helpers;

public class AuthConstants {
    public AuthConstants()
    {
    }
    public static string EnvironmentUAT = "UAT";
    public static string EnvironmentSales = "Sales";
    public static string EnvironmentOffice = "Office";
    public static string EnvironmentProduction = "Production";

    public static string DBPointerSales = "p_dpssales";
    public static string DBPointerOffice = "p_dpsoffice";
    public static string DBPointerProduction = "P_SOLROTIACyneNor";

}
