namespace Extractor { static class Program { static void Main(string[] args) { } } }
