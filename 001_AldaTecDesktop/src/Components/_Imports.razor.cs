/*
 * Holds an empty `_Imports` class whose `Execute` does nothing.
 */
namespace AldaTec.Desktop.Components;

public class _Imports
{
    protected void Execute()
    {
    }
}
