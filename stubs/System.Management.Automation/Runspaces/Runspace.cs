// Stand-in for PowerShell's System.Management.Automation.Runspaces namespace, which the wizards
// import: the runner runs each cmdlet in its own process, which is its only runspace.
namespace System.Management.Automation.Runspaces
{
    public abstract class Runspace
    {
    }
}
