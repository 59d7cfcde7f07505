// Stands in for the RenmeNex server: starts the stand-in API (settings in appsettings.json).
RenmeNexApi.Build(args).Run();
