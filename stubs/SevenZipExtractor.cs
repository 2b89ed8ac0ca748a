// Stand-in for the SevenZipExtractor package, which is not served here and of which nothing is
// called: cynoLix.xaml.cs only names the namespace in a using directive. The archives are unpacked
// by 7z.exe through Helps.ExecuteCommand.
namespace SevenZipExtractor
{
}
