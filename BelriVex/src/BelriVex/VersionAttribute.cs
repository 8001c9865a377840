using System;

namespace BelriVex
{
  /// <summary>
  /// Marks a function library with its major version and its source control revision.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class)]
  public class VersionAttribute : Attribute
  {
    public readonly int Major;
    public readonly string Revision;

    public VersionAttribute(int major, string revision)
    {
      Major = major;
      Revision = revision;
    }
  }
}
