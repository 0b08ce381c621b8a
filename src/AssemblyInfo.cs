[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("DllMstrSysMan.Tests")]
