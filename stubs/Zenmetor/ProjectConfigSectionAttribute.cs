// Stand-in for the ProjectConfigSection attribute: marks a ScriptableObject class as a section of the project settings.
using System;

[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public sealed class ProjectConfigSectionAttribute : Attribute
{
}
