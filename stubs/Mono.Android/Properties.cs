// Lets the program that plays the phone and the tests call the activity lifecycle (protected internal, as droid.md §2).
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Device")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Lannetra.Tests")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Xamarin.Forms.Platform.Android")]
