// Stand-in for the licence registration server (POST /basetvt/Licences/Enreg, DashLicencesWindow): it registers
// nothing and refuses every request, in the answer's own form (resultatJJ: statut "echec" and a message).
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

var app = WebApplication.Create(args);
app.MapPost("/basetvt/Licences/Enreg", () => Results.Content(
    "<?xml version=\"1.0\" encoding=\"utf-8\"?><resultatJJ><statut>echec</statut><message>Licence registration refused: this server registers no licence.</message><client>0</client><expiration></expiration><nb_licences>0</nb_licences></resultatJJ>",
    "application/xml"));
app.Run();
