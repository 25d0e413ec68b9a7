/*
 * Gives static access to the assembly that contains AboutMe.
 */
using System.Reflection;

namespace Ticketing.Core;

public class AboutMe
{
    public static Assembly Assembly => typeof(AboutMe).GetTypeInfo().Assembly;
}
