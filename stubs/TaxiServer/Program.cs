// Stand-in for the taxi server. Start: dotnet run --project stubs/TaxiServer -- --Port 5080
var port = int.Parse(new ConfigurationBuilder().AddCommandLine(args).AddEnvironmentVariables().Build()["Port"] ?? "5080");
await new TaxiServer().Build(port).RunAsync();
