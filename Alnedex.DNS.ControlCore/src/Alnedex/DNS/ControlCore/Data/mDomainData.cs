/*
 * Keeps one document per domain in the MongoDB "domains" collection, matched by its "domain" field
 * and holding axfrips, username (the owner), state (a DOMAIN_STATE value) and grade. SetMongo must
 * be called first, because every method calls GetDatabase on the stored Mongo object, which starts
 * as null. Adding checks for an existing document before inserting. Each update uses $set on one
 * field and judges success from the SafeModeResult it gets back. Reads return plain values: a
 * state number, an existence flag or a user's domain names.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using Alnedex;
using MongoDB.Bson;
using MongoDB.Driver;

namespace Alnedex.DNS.ControlCore.Data
{
    /// <summary>
    /// Holds no connection until SetMongo is given one. One instance can then serve any number of
    /// calls on that Mongo object.
    /// </summary>
    public class mDomainData
    {
        /// <summary>
        /// Shared by every method. It is null until SetMongo is called.
        /// </summary>
        Mongo mongo = null;
        public mDomainData()
        {
        }
        public void SetMongo(Mongo mongo)
        {
            this.mongo = mongo;
        }


        /// <summary>
        /// Shorthand overloads that default to no axfrIPs and grade 1.
        /// </summary>
        public STATECODE AddDomain(string domain, string username)
        {
            return AddDomain(domain, username, new string[] { }, 1);
        }
        public STATECODE AddDomain(string domain, string username, string[] axfrIPs)
        {
            return AddDomain(domain, username, axfrIPs, 1);
        }
        /// <summary>
        /// Any existing document with the same domain name yields CONFLICT, whatever its owner or
        /// state. A new document always starts as ENABLED.
        /// </summary>
        public STATECODE AddDomain(string domain, string username, string[] axfrIPs, int grade)
        {
            MongoDatabase db = mongo.GetDatabase();
                MongoCollection domains = db.GetCollection("domains");
                QueryDocument doc = new QueryDocument("domain", domain);
                MongoCursor<BsonDocument> cursor = domains.FindAs<BsonDocument>(doc);
                if (cursor.Count() != 0)
                {
                    return STATECODE.CONFLICT;
                }
                else
                {
                    BsonDocument bd = new BsonDocument("domain", domain);
                    // The array is stored exactly as given; it is empty when the call comes
                    // through the shorter overloads.
                    bd.Add("axfrips", BsonArray.Create(axfrIPs));
                    bd.Add("username", username);
                    bd.Add("state", (int)DOMAIN_STATE.ENABLED);
                    bd.Add("grade", grade);
                    domains.Insert(bd);
                    return STATECODE.SUCCESS;
                }
        }


        /// <summary>
        /// True when at least one document carries this domain name.
        /// </summary>
        public bool DomainExist(string domain)
        {
                MongoDatabase db = mongo.GetDatabase();
                MongoCollection domains = db.GetCollection("domains");
                QueryDocument doc = new QueryDocument("domain", domain);
                MongoCursor<BsonDocument> cursor = domains.FindAs<BsonDocument>(doc);
                if (cursor.Count() != 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            
        }

        /// <summary>
        /// Replaces the whole axfrips array and matches on the domain name alone. One affected
        /// document gives SUCCESS, while an unknown domain gives ERROR.
        /// </summary>
        public STATECODE UpdateDomain(string domain, string username, string[] axfrIPs)
        {

            MongoDatabase db = mongo.GetDatabase();
                MongoCollection domains = db.GetCollection("domains");
                QueryDocument doc = new QueryDocument("domain", domain);
                BsonDocument bd = new BsonDocument();
                bd.Add("axfrips", BsonArray.Create(axfrIPs));
                UpdateDocument update = new UpdateDocument("$set", bd);
                // Called without a multi flag, Update changes at most one document, so the count
                // here is 0 or 1.
                SafeModeResult result = domains.Update(doc, update, SafeMode.True);
                if (result.DocumentsAffected == 1)
                {
                    return STATECODE.SUCCESS;
                }
                else
                    return STATECODE.ERROR;
            
        }

        /// <summary>
        /// Remove without flags deletes every document with this name. result.Ok reports whether
        /// the command succeeded, so the method also returns true when nothing matched, unlike the
        /// update methods.
        /// </summary>
        public bool DeleteDomain(string domain)
        {
            
                QueryDocument doc = new QueryDocument("domain", domain);
                MongoCollection domains = mongo.GetDatabase().GetCollection("domains");
                SafeModeResult result = domains.Remove(doc, SafeMode.True);
                return result.Ok;
            
        }
        /// <summary>
        /// Writes DISABLED (0). Returns false only when the affected count is 0, for example for an
        /// unknown domain.
        /// </summary>
        public bool DisableDomain(string domain)
        {

           
                MongoDatabase db = mongo.GetDatabase();
                MongoCollection domains = db.GetCollection("domains");
                QueryDocument doc = new QueryDocument("domain", domain);
                UpdateDocument update = new UpdateDocument("$set", new BsonDocument("state", (int)DOMAIN_STATE.DISABLED));
                SafeModeResult result = domains.Update(doc, update, SafeMode.True);
                return !(result.DocumentsAffected == 0);
            
        }
        /// <summary>
        /// Writes ENABLED (1), with the same return rule as DisableDomain.
        /// </summary>
        public bool EnableDomain(string domain)
        {

            
                MongoDatabase db = mongo.GetDatabase();
                MongoCollection domains = db.GetCollection("domains");
                QueryDocument doc = new QueryDocument("domain", domain);
                UpdateDocument update = new UpdateDocument("$set", new BsonDocument("state", (int)DOMAIN_STATE.ENABLED));
                SafeModeResult result = domains.Update(doc, update, SafeMode.True);
                return !(result.DocumentsAffected == 0);
            
        }
        /// <summary>
        /// Writes ADMIN_DISABLE (-1), a value separate from the user's own DISABLED (0), so
        /// GetDomainState can tell the two apart.
        /// </summary>
        public bool AdminDisableDomain(string domain)
        {
            
                MongoDatabase db = mongo.GetDatabase();
                MongoCollection domains = db.GetCollection("domains");
                QueryDocument doc = new QueryDocument("domain", domain);
                UpdateDocument update = new UpdateDocument("$set", new BsonDocument("state", (int)DOMAIN_STATE.ADMIN_DISABLE));
                SafeModeResult result = domains.Update(doc, update, SafeMode.True);
                return !(result.DocumentsAffected == 0);
            
        }


        


        /// <summary>
        /// Returns NOT_EXIST (-2) when nothing matches; otherwise it returns the state of the first
        /// document the cursor yields. A document without a state field throws on the lookup.
        /// </summary>
        public int GetDomainState(string domain)
        {
                MongoDatabase db = mongo.GetDatabase();
                MongoCollection domains = db.GetCollection("domains");
                QueryDocument doc = new QueryDocument("domain", domain);
                MongoCursor<BsonDocument> cursor = domains.FindAs<BsonDocument>(doc);

                if (cursor.Count() == 0)
                    return (int)DOMAIN_STATE.NOT_EXIST;
                else
                {
                    foreach (BsonDocument bd in cursor)
                    {
                        return int.Parse(bd["state"].ToString());
                    }
                    // Reached only if enumeration yields nothing even though Count reported
                    // matches.
                    return (int)DOMAIN_STATE.NOT_EXIST;
                }
            
        }

        /// <summary>
        /// True only when exactly one document is affected; false for an unknown domain.
        /// </summary>
        public bool ChangeDomainGrade(string domain,int grade)
        {

           
                MongoDatabase db = mongo.GetDatabase();
                MongoCollection domains = db.GetCollection("domains");
                QueryDocument doc = new QueryDocument("domain", domain);
                BsonDocument bd = new BsonDocument();
                bd.Add("grade", grade);
                UpdateDocument update = new UpdateDocument("$set", bd);
                SafeModeResult result = domains.Update(doc, update, SafeMode.True);
                return result.DocumentsAffected==1;
            
        }



        /// <summary>
        /// Reassigns the owner without looking at who owns the domain now.
        /// </summary>
        public bool ChangeDomainOwner(string domain, string newUsername)
        {


            MongoDatabase db = mongo.GetDatabase();
            MongoCollection domains = db.GetCollection("domains");
            QueryDocument doc = new QueryDocument("domain", domain);
            BsonDocument bd = new BsonDocument();
            bd.Add("username", newUsername);
            UpdateDocument update = new UpdateDocument("$set", bd);
            SafeModeResult result = domains.Update(doc, update, SafeMode.True);
            return result.DocumentsAffected == 1;

        }
        /// <summary>
        /// The current owner is added to the filter, so the change happens only when the domain
        /// belongs to oldUsername; otherwise it returns false.
        /// </summary>
        public bool ChangeDomainOwner(string domain, string newUsername, string oldUsername)
        {


            MongoDatabase db = mongo.GetDatabase();
            MongoCollection domains = db.GetCollection("domains");
            QueryDocument doc = new QueryDocument("domain", domain);
            doc.Add("username", oldUsername);
            BsonDocument bd = new BsonDocument();
            bd.Add("username", newUsername);
            UpdateDocument update = new UpdateDocument("$set", bd);
            SafeModeResult result = domains.Update(doc, update, SafeMode.True);
            return result.DocumentsAffected == 1;

        }

        /// <summary>
        /// Collects the names of all domains owned by username, in cursor order. Returns an empty
        /// array when the user owns none.
        /// </summary>
        public string[] GetUserDomains(string username)
        {
            ArrayList ret = new ArrayList();
                MongoCollection domains = mongo.GetDatabase().GetCollection("domains");
                QueryDocument doc = new QueryDocument("username", username);
                MongoCursor<BsonDocument> cursor = domains.FindAs<BsonDocument>(doc);
                foreach (BsonDocument bd in cursor)
                {
                    ret.Add(bd["domain"].ToString());
                }
            return (string[])ret.ToArray(typeof(string));
        }
    }
}
