/*
 * Extension methods that flatten alert SDK objects into nested ServerEventInfo entries and rebuild
 * them, each Put paired with a Get that reads the same prefixed key. Compound values nest: an
 * alert holds its AlertInfo, which holds an AlertModelId string, and a model holds its
 * AlertBehaviour and id. So each outer Put calls the inner Put with a fixed sub-name, and each
 * outer Get calls the matching inner Get with that same sub-name. The key prefix depends on the
 * kind of value, so a name written by one overload is read back only by the Get that uses the same
 * prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Console.Common;
using SDK = Obvilix.Console.SDK;

namespace Obvilix.Core.Common.Alerts
{
    public static class AlertEventConversionExtensions
    {
        public static void Put(this ServerEventInfo info, string name, SDK.Alert alert)
        {
            // Alerts, models and raw status ints all use the "__alertModel__" prefix, so one name
            // passed to any of these overloads refers to the same key.
            name = "__alertModel__" + name;
            var f = new ServerEventInfo();
            f["time"] = alert.DateTime;
            f["id"] = alert.Id.Value;
            // Nests the AlertInfo under the key "__alertInfo__info" inside f, and GetAlert reads
            // it back with GetAlertInfo("info").
            f.Put("info", alert.Info);
            f["status"] = (int)alert.Status;
            info[name] = f;

        }

        public static SDK.Alert GetAlert(this ServerEventInfo info, string name)
        {
            name = "__alertModel__" + name;
            // A missing entry gives null rather than an exception, but the nested reads below have
            // no such check.
            if (!info.Has(name)) return null;
            var f = info.Get<ServerEventInfo>(name);
            var id = new SDK.AlertId(f.Get<long>("id"));
            var time = f.Get<DateTime>("time");
            var alertInfo = f.GetAlertInfo("info");
            var status = f.Get<SDK.Alert.EStatus>("status");

            return new SDK.Alert(id, alertInfo, time){Status=status};



        }

        public static void Put(this ServerEventInfo info, string name, SDK.AlertModel model)
        {
            name = "__alertModel__" + name;
            var f = new ServerEventInfo();
            f.Put("behaviour", model.AlertBehaviour);
            f.Put("id", model.AlertModelId);
            f["description"] = model.LongDescription;
            // Only the owner's name is kept, and GetAlertModel rebuilds the owner from it through
            // GetUser and a product list.
            f["owner"] = model.Owner.Name;
            f["severity"] = (int)model.Severity;
            f["name"] = model.ShortName;

            info[name] = f;
        }

        public static SDK.AlertModel GetAlertModel(this ServerEventInfo info, string name, IEnumerable<SDK.ProductInfo> products)
        {

            name = "__alertModel__" + name;
            if (!info.Has(name)) return null;
            var f = info.Get<ServerEventInfo>(name);
            var behaviour = f.GetAlertBehaviour("behaviour");
            var modelId = f.GetAlertModelId("id");
            var description = f.Get<string>("description");
            // Resolving the owner needs the caller's products: a name equal to a product display
            // name becomes that product's user, and any other name becomes a plain named user.
            var owner = f.GetUser("owner", products);
            var severity = f.Get<SDK.AlertModel.ESeverity>("severity");
            var shortName = f.Get<string>("name");
            // The model id was stored as one string and is split back into its product id and
            // alert type id for the constructor.
            var m = new SDK.AlertModel(modelId.ProductId, modelId.AlertTypeId, owner, severity, shortName, description, behaviour);
            return m;

        }
        public static void Put(this ServerEventInfo info, string name, SDK.AlertInfo alert)
        {

            name = "__alertInfo__" + name;
            var f = new ServerEventInfo();
            f["description"] = alert.Description;
            f.Put("id", alert.ModelId);
            // Only the GUID of each workstation is stored, and GetAlertInfo wraps each one in a
            // new WorkstationId.
            f.Put(alert.WorkstationIds.Select(w => w.guid), "workstations");
              info[name] = f;

        }

        public static SDK.AlertInfo GetAlertInfo(this ServerEventInfo info, string name)
        {

            name = "__alertInfo__" + name;
            var f = info.Get<ServerEventInfo>(name);
            var id = f.GetAlertModelId("id");
            var workstationids = f.GetList<Guid>("workstations").Select(g=>new WorkstationId(g)).ToList();
            var description = f.Get<string>("description");
            return new SDK.AlertInfo(id, workstationids, description);

        }

        public static void Put(this ServerEventInfo info, string name, SDK.AlertBehaviour behaviour)
        {
            name = "__alertBehaviour__" + name;
            var f = new ServerEventInfo();
            // A null behaviour still writes an empty nested entry, so the key exists with no flags
            // and no email list.
            if (behaviour != null)
            {
                // Flags are written only when true, so a flag that is not written is what marks an
                // action as absent.
                if (behaviour.ContainsAction(SDK.AlertBehaviour.EActionType.LogToDisk))
                    f["addToHistory"] = true;
                if (behaviour.ContainsAction(SDK.AlertBehaviour.EActionType.ShowInConsole))
                    f["showInConsole"] = true;
                IList<string> emails;
                if (behaviour.TryGetDestinations(SDK.AlertBehaviour.EActionType.SendEmail, out emails))
                {
                    f.Put(emails, "email");
                }


            }
            info[name] = f;
        }

        public static SDK.AlertBehaviour GetAlertBehaviour(this ServerEventInfo info, string name)
        {
            name = "__alertBehaviour__" + name;
            var f = info.Get<ServerEventInfo>(name);
            var addToHistory = f.Get<bool>("addToHistory");
            var showInConsole = f.Get<bool>("showInConsole");
            var b = new SDK.AlertBehaviour();
            if (addToHistory)
                b.AddAction(SDK.AlertBehaviour.EActionType.LogToDisk);

            if (showInConsole)
                b.AddAction(SDK.AlertBehaviour.EActionType.ShowInConsole);

            var emailDests = f.GetList<string>("email");
            // Each stored address becomes its own SendEmail action on the rebuilt behaviour.
            foreach (var e in emailDests)
                b.AddAction(SDK.AlertBehaviour.EActionType.SendEmail, e);

            return b;
        }

        public static void Put(this ServerEventInfo info, string name, SDK.AlertModelId id)
        {
            name = "__alertmodelid__" + name;
            // Stored as "<product id>:<type id>", so product text P with type 7 gives "P:7". The
            // reader splits on ':' and parses the second part as an int, so the round trip needs
            // product id text without ':'.
            string s = id.ProductId.ToString() + ":" + id.AlertTypeId;
            info[name] = s;
        }

        public static SDK.AlertModelId GetAlertModelId(this ServerEventInfo info, string name)
        {
            name = "__alertmodelid__" + name;
            var s = info.Get<string>(name).Split(':');
            var pid = new ProductId(s[0]);
            var atypeid = int.Parse(s[1]);
            var id = new SDK.AlertModelId(pid, atypeid);
            return id;
        }

        static SDK.User GetUser(this ServerEventInfo info, string name, IEnumerable<SDK.ProductInfo> products)
        {
            string username = info.Get<string>(name);
            // The first product whose DisplayName equals the stored name wins, and the string
            // comparison is exact and case-sensitive.
            var match = products.Where(product => username == product.DisplayName).FirstOrDefault();
            if (match != null) return new SDK.LoadinUser(match);
            return new SDK.User(username);
        }

        /// <summary>
        /// Stores the status as a bare int rather than a nested entry, and GetAlertStatus reads it
        /// back.
        /// </summary>
        public static void Put(this ServerEventInfo info, string name, int newStatus)
        {
            name = "__alertModel__" + name;
            info[name] = newStatus;
        }

        public static int GetAlertStatus(this ServerEventInfo info, string name)
        {
            name = "__alertModel__" + name;
            int v = info.Get<int>(name);
            return v;
        }
    }

}
