// Stand-in for the company's SFM server, which cannot be had here: answers the endpoints the SynoRo client calls
// (POST, JSON, paths matched without regard to case) from its own data file (SfmData.json beside it) and what it
// has been sent. The login is checked on every call; every answer carries errinfo.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;

namespace SfmServer
{
    public class SfmServer
    {
        readonly JsonObject m_Data;
        readonly JsonObject m_Uploads;
        readonly string m_UploadsFile;

        public SfmServer(string dataFile)
        {
            m_Data = JsonNode.Parse(File.ReadAllText(dataFile)).AsObject();
            // what it is sent is kept beside the data
            m_UploadsFile = Path.ChangeExtension(dataFile, ".uploads.json");
            m_Uploads = File.Exists(m_UploadsFile) ? JsonNode.Parse(File.ReadAllText(m_UploadsFile)).AsObject() : new JsonObject();
        }

        JsonArray Uploads(string name)
        {
            return (JsonArray)(m_Uploads[name] ??= new JsonArray());
        }

        JsonObject Saved()
        {
            File.WriteAllText(m_UploadsFile, m_Uploads.ToJsonString());
            return Ok(new JsonObject { ["Saved_Retu"] = 1 });
        }

        /// <summary>Starts the server on the given address (e.g. http://127.0.0.1:5080) with the given data file.</summary>
        public static WebApplication Start(string url, string dataFile)
        {
            var server = new SfmServer(dataFile);
            WebApplication app = WebApplication.CreateBuilder().Build();
            app.Urls.Add(url);
            app.MapPost("/{service}/{op}", async (string service, string op, HttpRequest request) =>
            {
                JsonObject body = (await JsonNode.ParseAsync(request.Body))?.AsObject() ?? new JsonObject();
                JsonObject answer;
                lock (server) answer = server.Answer(service, op, body);
                return answer == null ? Results.NotFound() : Results.Content(answer.ToJsonString(), "application/json");
            });
            app.Start();
            return app;
        }

        public static void Main(string[] args)
        {
            string url = "http://127.0.0.1:5080", data = Path.Combine(AppContext.BaseDirectory, "SfmData.json");
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--urls") url = args[i + 1];
                if (args[i] == "--data") data = args[i + 1];
            }
            Start(url, data).WaitForShutdown();
        }

        IEnumerable<JsonObject> Table(string name)
        {
            return (m_Data[name] as JsonArray ?? new JsonArray()).Select(n => n.AsObject());
        }

        static JsonObject ErrInfo(int loginfail, int errcode, string errdesc)
        {
            return new JsonObject { ["loginfail"] = loginfail, ["errcode"] = errcode, ["errdesc"] = errdesc };
        }

        static JsonObject Ok(JsonObject answer)
        {
            answer["errinfo"] = ErrInfo(0, 0, "");
            return answer;
        }

        static JsonObject Lov(IEnumerable<JsonNode> records)
        {
            return Ok(new JsonObject { ["lov"] = new JsonArray(records.Select(r => r.DeepClone()).ToArray()) });
        }

        static DateTime Date(JsonNode d)
        {
            return d == null ? DateTime.MinValue : new DateTime((int)d["year"], (int)d["month"], (int)d["day"]);
        }

        static string Str(JsonNode n) { return n == null ? null : (string)n; }

        /// <summary>The post and the posts under it, found through each post's parent (prid).</summary>
        List<string> PostTree(string postRid)
        {
            var tree = new List<string> { postRid };
            for (int i = 0; i < tree.Count; i++)
                tree.AddRange(Table("posts").Where(p => Str(p["prid"]) == tree[i]).Select(p => Str(p["rid"])));
            return tree;
        }

        /// <summary>The posts above a post, its parent first.</summary>
        List<string> PostsAbove(string postRid)
        {
            var above = new List<string>();
            string p = postRid;
            while (!string.IsNullOrEmpty(p = Str(Table("posts").FirstOrDefault(x => Str(x["rid"]) == p)?["prid"])))
                above.Add(p);
            return above;
        }

        static double Num(JsonNode n) { return n == null ? 0 : (double)n; }

        /// <summary>Working figures of a post for the month up to a date, from the DCRs it was sent:
        /// field-work days, doctor calls, doctors in the post's list, and those of them met.</summary>
        (int days, int calls, int active, List<string> met, List<string> missed) Work(string postRid, DateTime asOn)
        {
            var fieldWork = Table("worktypes").Where(w => (int?)w["wtcate"] == 1).Select(w => Str(w["rid"])).ToList();
            var dcrs = Uploads("dcrs").Where(d => Str(d["postrid"]) == postRid && Date(d["acdate"]) <= asOn
                && Date(d["acdate"]) >= asOn.AddDays(1 - asOn.Day) && fieldWork.Contains(Str(d["wtrid"]))).ToList();
            var calls = dcrs.SelectMany(d => d["lstdcrcall"].AsArray()).Select(c => Str(c["drrid"])).Where(r => !string.IsNullOrEmpty(r)).ToList();
            var list = Table("postdr").Where(pd => Str(pd["postrid"]) == postRid).Select(pd => Str(pd["drrid"])).ToList();
            return (dcrs.Count, calls.Count, list.Count, list.Where(calls.Contains).ToList(), list.Where(r => !calls.Contains(r)).ToList());
        }

        JsonObject Answer(string service, string op, JsonObject body)
        {
            JsonNode login = body["logininfo"] ?? body;
            JsonObject user = Table("users").FirstOrDefault(u => Str(u["loginname"]) == Str(login["loginname"]) && Str(u["loginpwd"]) == (Str(login["loginpwd"]) ?? ""));
            if (user == null)
                return new JsonObject { ["errinfo"] = ErrInfo(1, 500002, "Login Name Or Password Is Wrong."), ["lov"] = new JsonArray() };
            string post = Str(user["postrid"]);
            var tree = PostTree(post);
            var above = PostsAbove(post);
            DateTime asOn = Date(body["asondate"]), monthStart = asOn.AddDays(1 - asOn.Day);
            // sales and returns of the post and those under it between two dates, and their targets of the month
            List<JsonObject> Sales(DateTime from, DateTime to) =>
                Table("sales").Where(r => tree.Contains(Str(r["postrid"])) && Date(r["date"]) >= from && Date(r["date"]) <= to).ToList();
            List<JsonObject> Targets() =>
                Table("targets").Where(r => tree.Contains(Str(r["postrid"])) && Date(r["date"]) >= monthStart && Date(r["date"]) <= monthStart.AddMonths(1).AddDays(-1)).ToList();
            // outstanding of each invoice as on the date: its amount less the receipts for it; overdue past its due date
            List<(JsonObject r, double os, double od)> Invoices() =>
                Table("invoices").Where(r => tree.Contains(Str(r["postrid"])) && Date(r["date"]) <= asOn).Select(r =>
                {
                    double os = Num(r["amount"]) - Table("receipts").Where(c => Str(c["invno"]) == Str(r["invno"]) && Date(c["date"]) <= asOn).Sum(c => Num(c["amount"]));
                    return (r, os, od: Date(r["duedate"]) < asOn ? os : 0);
                }).Where(i => i.os > 0).ToList();

            switch (service.ToLowerInvariant() + "/" + op.ToLowerInvariant())
            {
                case "downloaddata.svc/setup":
                    return Ok(new JsonObject
                    {
                        ["locinfoulminite"] = (int?)user["locinfoulminute"] ?? 15,
                        ["locinfoulstime"] = (double?)user["locinfoulstime"] ?? 9.30,
                        ["locinfouletime"] = (double?)user["locinfouletime"] ?? 19.30
                    });
                case "downloaddata.svc/imst":
                    return Lov(Table("items"));
                case "downloaddata.svc/wtmst":
                    return Lov(Table("worktypes"));
                case "downloaddata.svc/drcatgift":
                    return Lov(Table("drcatgift"));
                case "downloaddata.svc/chemcatgift":
                    return Lov(Table("chemcatgift"));
                case "downloaddata.svc/postmst":
                    return Lov(Table("posts").Where(p => tree.Contains(Str(p["rid"])) || above.Contains(Str(p["rid"]))).Select(p =>
                    {
                        JsonObject r = p.DeepClone().AsObject();
                        r["isself"] = Str(p["rid"]) == post ? 1 : 0;
                        return r;
                    }));
                case "downloaddata.svc/citymst":
                    JsonObject ownPost = Table("posts").First(p => Str(p["rid"]) == post);
                    var ownCities = (ownPost["cityrids"] as JsonArray ?? new JsonArray()).Select(Str).ToList();
                    return Lov(Table("cities").Select(c =>
                    {
                        JsonObject r = c.DeepClone().AsObject();
                        r["ispostcity"] = ownCities.Contains(Str(c["rid"])) ? 1 : 0;
                        r["ishqcity"] = Str(c["rid"]) == Str(ownPost["hqcityrid"]) ? 1 : 0;
                        return r;
                    }));
                case "downloaddata.svc/drmst":
                    var ownDoctors = Table("postdr").Where(pd => Str(pd["postrid"]) == post).Select(pd => Str(pd["drrid"])).ToList();
                    return Lov(Table("doctors").Where(d => ownDoctors.Contains(Str(d["rid"]))));
                case "downloaddata.svc/postdr":
                    return Lov(Table("postdr").Where(pd => Str(pd["postrid"]) == post || above.Contains(Str(pd["postrid"]))));
                case "downloaddata.svc/chemmst":
                    return Lov(Table("chemists").Where(c => Str(c["postrid"]) == post));
                case "downloaddata.svc/mp":
                    DateTime from = Date(body["fromdate"]), to = Date(body["todate"]);
                    return Lov(Table("plans").Where(p => Str(p["postrid"]) == post && Date(p["acdate"]) >= from && Date(p["acdate"]) <= to));
                case "downloaddata.svc/salessummary":
                    var mtdSales = Sales(monthStart, asOn);
                    return Ok(new JsonObject
                    {
                        ["salesamount"] = mtdSales.Sum(r => Num(r["salesamount"])),
                        ["retuamount"] = mtdSales.Sum(r => Num(r["retuamount"])),
                        ["targetamount"] = Targets().Sum(r => Num(r["targetamount"])),
                        ["secsalesamount"] = Sales(monthStart.AddMonths(-1), monthStart.AddDays(-1)).Sum(r => Num(r["salesamount"]) - Num(r["retuamount"]))
                    });
                case "downloaddata.svc/salesdetail":
                    JsonObject answer = Lov(Sales(monthStart, asOn).GroupBy(r => (Str(r["postrid"]), Str(r["mktgeoridpool"]), Str(r["mktgeonamepool"]), Str(r["glrid"]), Str(r["glname"]))).Select(g => new JsonObject
                    {
                        ["postrid"] = g.Key.Item1, ["mktgeoridpool"] = g.Key.Item2, ["mktgeonamepool"] = g.Key.Item3, ["glrid"] = g.Key.Item4, ["glname"] = g.Key.Item5,
                        ["salesamount"] = g.Sum(r => Num(r["salesamount"])), ["retuamount"] = g.Sum(r => Num(r["retuamount"]))
                    }));
                    answer["lovtarget"] = new JsonArray(Targets().GroupBy(r => (Str(r["postrid"]), Str(r["mktgeoridpool"]), Str(r["mktgeonamepool"]))).Select(g => new JsonObject
                    {
                        ["postrid"] = g.Key.Item1, ["mktgeoridpool"] = g.Key.Item2, ["mktgeonamepool"] = g.Key.Item3, ["targetamount"] = g.Sum(r => Num(r["targetamount"]))
                    }).ToArray());
                    return answer;
                case "downloaddata.svc/ossummary":
                    var invoices = Invoices();
                    return Ok(new JsonObject { ["osamount"] = invoices.Sum(i => i.os), ["odamount"] = invoices.Sum(i => i.od) });
                case "downloaddata.svc/osdetail":
                    // each row carries its GL's whole outstanding, as the client divides it among the GL's pools
                    var all = Invoices();
                    return Lov(all.GroupBy(i => (Str(i.r["postrid"]), Str(i.r["mktgeoridpool"]), Str(i.r["mktgeonamepool"]), Str(i.r["glrid"]), Str(i.r["glname"]))).Select(g => new JsonObject
                    {
                        ["postrid"] = g.Key.Item1, ["mktgeoridpool"] = g.Key.Item2, ["mktgeonamepool"] = g.Key.Item3, ["glrid"] = g.Key.Item4, ["glname"] = g.Key.Item5,
                        ["osamount"] = all.Where(i => Str(i.r["glrid"]) == g.Key.Item4).Sum(i => i.os),
                        ["odamount"] = all.Where(i => Str(i.r["glrid"]) == g.Key.Item4).Sum(i => i.od)
                    }));
                case "downloaddata.svc/workdetail":
                    return Lov(tree.Select(p => (p, w: Work(p, asOn))).Select(x => new JsonObject
                    {
                        ["postrid"] = x.p, ["workingdays"] = x.w.days, ["callcount"] = x.w.calls, ["activedrcount"] = x.w.active, ["drmatecount"] = x.w.met.Count
                    }));
                case "downloaddata.svc/worksummary":
                    var self = Work(post, asOn);
                    var team = tree.Select(p => Work(p, asOn)).ToList();
                    double teamDays = team.Sum(w => w.days), teamActive = team.Sum(w => w.active);
                    return Ok(new JsonObject
                    {
                        ["drcallaverageself"] = self.days == 0 ? 0 : (double)self.calls / self.days,
                        ["drcoverageself"] = self.active == 0 ? 0 : 100.0 * self.met.Count / self.active,
                        ["drmissedself"] = self.missed.Count,
                        ["drcallaverage"] = teamDays == 0 ? 0 : team.Sum(w => w.calls) / teamDays,
                        ["drcoverage"] = teamActive == 0 ? 0 : 100.0 * team.Sum(w => w.met.Count) / teamActive,
                        ["drmissed"] = team.Sum(w => w.missed.Count)
                    });
                case "downloaddata.svc/misseddoctors":
                    string asked = Str(body["postrid"]);
                    if (!tree.Contains(asked)) return Ok(new JsonObject { ["lov"] = new JsonArray() });
                    var missed = Work(asked, asOn).missed;
                    return Lov(Table("doctors").Where(d => missed.Contains(Str(d["rid"]))).Select(d => d["drname"]));
                case "uploaddata.svc/dcr":
                    // one DCR a user and date: a second upload replaces the first
                    DateTime acdate = Date(body["acdate"]);
                    var dcrs = Uploads("dcrs");
                    foreach (JsonNode old in dcrs.Where(d => Str(d["loginname"]) == Str(user["loginname"]) && Date(d["acdate"]) == acdate).ToList())
                        dcrs.Remove(old);
                    JsonObject dcr = body.DeepClone().AsObject();
                    dcr.Remove("logininfo");
                    dcr["loginname"] = Str(user["loginname"]);
                    dcr["postrid"] = post;
                    dcrs.Add(dcr);
                    return Saved();
                case "uploaddata.svc/locinfo":
                    foreach (JsonNode loc in body["lstlocinfo"].AsArray())
                    {
                        JsonObject l = loc.DeepClone().AsObject();
                        l["loginname"] = Str(user["loginname"]);
                        Uploads("locinfo").Add(l);
                    }
                    return Saved();
                case "uploaddata.svc/infomessage":
                    Uploads("infomessages").Add(new JsonObject { ["loginname"] = Str(user["loginname"]), ["activity"] = Str(body["activity"]), ["msg"] = Str(body["msg"]) });
                    return Saved();
                case "downloaddata.svc/jwcalls":
                    // the doctor calls other users made that day with this user's post joint working,
                    // as seen by this user: the uploading DCR's post stands where this user's post stood
                    DateTime day = Date(body["dcrdate"]);
                    return Lov(Uploads("dcrs").Where(d => Str(d["postrid"]) != post && Date(d["acdate"]) == day)
                        .SelectMany(d => d["lstdcrcall"].AsArray().Select(c => (d, c)))
                        .Where(x => !string.IsNullOrEmpty(Str(x.c["drrid"])) && Enumerable.Range(1, 4).Any(i => Str(x.c["postridjw" + i]) == post))
                        .Select(x =>
                        {
                            JsonObject c = x.c.DeepClone().AsObject();
                            foreach (int i in Enumerable.Range(1, 4).Where(i => Str(c["postridjw" + i]) == post))
                                c["postridjw" + i] = Str(x.d["postrid"]);
                            return c;
                        }));
            }
            return null;
        }
    }
}
