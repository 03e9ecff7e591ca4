/*
 * Declares the public class FileRelay, which has no members.
 */
namespace RalvoRio.Lorravel
{
    public class FileRelay
    {
    }
}
