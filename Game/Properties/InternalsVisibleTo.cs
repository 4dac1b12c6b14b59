// The lobby stand-in plays the game's server, which shares the Model rules with the client (a new
// account's starting team: Model.Army.CreateNew, Model.Unit.ValidateProfileUnits).
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Lobby")]
