/*
 * A parameterless callback that ProcessHelper calls when its work ends.
 */
namespace App
{
    public delegate void VoidAction();
}
