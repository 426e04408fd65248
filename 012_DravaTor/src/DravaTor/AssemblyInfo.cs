// ApplicationManager (001) builds against this assembly and reads stored files' paths through C.Attachment, which is internal.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("ApplicationManager")]
