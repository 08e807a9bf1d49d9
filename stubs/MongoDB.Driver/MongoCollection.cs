// Stand-in for the legacy MongoDB C# driver 1.x (MongoDB.Driver, MongoDB.Driver.Builders):
// collections, cursors, query and update documents, write results and the Query builder that
// the code calls. Every operation is evaluated by stubs/mongod.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;

namespace MongoDB.Driver
{
    /// <summary>
    /// Every collection operation becomes one request document naming the operation and the
    /// collection, sent through the database's server, with results built from the reply; cursors
    /// send a new find each time they are enumerated.
    /// </summary>
    public interface IMongoQuery { }
    public interface IMongoUpdate { }

    public class QueryDocument : BsonDocument, IMongoQuery
    {
        public QueryDocument() { }
        public QueryDocument(string name, BsonValue value) : base(name, value) { }
    }

    public class UpdateDocument : BsonDocument, IMongoUpdate
    {
        public UpdateDocument() { }
        public UpdateDocument(string name, BsonValue value) : base(name, value) { }
    }

    public enum UpdateFlags { None = 0, Upsert = 1 }

    public class SafeMode
    {
        SafeMode() { }
        public static readonly SafeMode True = new SafeMode();
    }

    public class SafeModeResult
    {
        internal SafeModeResult(BsonDocument reply) { Ok = reply["ok"].ToBoolean(); DocumentsAffected = reply["n"].ToInt32(); }
        public bool Ok { get; private set; }
        public int DocumentsAffected { get; private set; }
    }

    public abstract class MongoCollection
    {
        readonly MongoDatabase database;
        readonly string name;
        internal MongoCollection(MongoDatabase database, string name) { this.database = database; this.name = name; }

        internal BsonDocument Call(string op, BsonDocument args)
        {
            var request = new BsonDocument { { "op", op }, { "coll", name } }.AddRange(args);
            return database.Server.Call(request, database.Name);
        }

        public MongoCursor<T> FindAs<T>(IMongoQuery query) { return new MongoCursor<T>(this, (BsonDocument)query); }
        public MongoCursor<T> FindAllAs<T>() { return FindAs<T>(new QueryDocument()); }
        public T FindOneAs<T>() { return FindOneAs<T>(new QueryDocument()); }
        public T FindOneAs<T>(IMongoQuery query) { return new MongoCursor<T>(this, (BsonDocument)query, 1).FirstOrDefault(); }

        public SafeModeResult Insert<T>(T document) { return Insert(document, SafeMode.True); }
        /// <summary>
        /// The safeMode argument is ignored here: every write waits for the reply and returns a
        /// SafeModeResult, whereas the real driver returns null when safe mode is off.
        /// </summary>
        public SafeModeResult Insert<T>(T document, SafeMode safeMode)
        {
            var doc = document.ToBsonDocument();
            if (!doc.Contains("_id")) doc.InsertAt(0, new BsonElement("_id", ObjectId.GenerateNewId()));
            return new SafeModeResult(Call("insert", new BsonDocument("doc", doc)));
        }

        // With an _id: replaces the document of that _id, or inserts it; without: inserts.
        public SafeModeResult Save<T>(T document, SafeMode safeMode)
        {
            var doc = document.ToBsonDocument();
            if (!doc.Contains("_id")) return Insert(doc, safeMode);
            return new SafeModeResult(Call("update", new BsonDocument { { "q", new BsonDocument("_id", doc["_id"]) }, { "u", doc }, { "flags", (int)UpdateFlags.Upsert } }));
        }

        public SafeModeResult Update(IMongoQuery query, IMongoUpdate update, SafeMode safeMode) { return Update(query, update, UpdateFlags.None, safeMode); }
        public SafeModeResult Update(IMongoQuery query, IMongoUpdate update, UpdateFlags flags, SafeMode safeMode)
        {
            return new SafeModeResult(Call("update", new BsonDocument { { "q", (BsonDocument)query }, { "u", (BsonDocument)update }, { "flags", (int)flags } }));
        }

        public SafeModeResult Remove(IMongoQuery query) { return Remove(query, SafeMode.True); }
        public SafeModeResult Remove(IMongoQuery query, SafeMode safeMode) { return new SafeModeResult(Call("remove", new BsonDocument("q", (BsonDocument)query))); }
        public SafeModeResult RemoveAll(SafeMode safeMode) { return Remove(new QueryDocument(), safeMode); }

        public long Count() { return Call("count", new BsonDocument("q", new BsonDocument()))["n"].ToInt64(); }
        public IEnumerable<BsonValue> Distinct(string key) { return Call("distinct", new BsonDocument("key", key))["values"].AsBsonArray; }

        static string IndexName(string[] keyNames) { return string.Join("_", keyNames.Select(k => k + "_1")); }
        public SafeModeResult CreateIndex(params string[] keyNames) { return new SafeModeResult(Call("createIndex", new BsonDocument { { "name", IndexName(keyNames) }, { "key", new BsonArray(keyNames) } })); }
        public bool IndexExists(params string[] keyNames) { return Call("indexExists", new BsonDocument("name", IndexName(keyNames)))["exists"].ToBoolean(); }
        public bool Exists() { return Call("exists", new BsonDocument())["exists"].ToBoolean(); }
        /// <summary>
        /// Drop returns an empty CommandResult here instead of one holding the server's reply.
        /// </summary>
        public CommandResult Drop() { Call("drop", new BsonDocument()); return new CommandResult(); }
    }

    public class MongoCollection<TDefaultDocument> : MongoCollection
    {
        internal MongoCollection(MongoDatabase database, string name) : base(database, name) { }
    }

    // A cursor asks the server again on each enumeration and on each Count().
    public abstract class MongoCursor : IEnumerable
    {
        readonly MongoCollection collection;
        readonly BsonDocument query;
        readonly int limit;
        internal BsonArray Sort = new BsonArray();
        internal MongoCursor(MongoCollection collection, BsonDocument query, int limit) { this.collection = collection; this.query = query; this.limit = limit; }

        public long Count() { return collection.Call("count", new BsonDocument("q", query))["n"].ToInt64(); }

        internal IEnumerable<BsonDocument> Fetch()
        {
            var reply = collection.Call("find", new BsonDocument { { "q", query }, { "sort", Sort }, { "limit", limit } });
            return reply["docs"].AsBsonArray.Select(d => d.AsBsonDocument);
        }

        IEnumerator IEnumerable.GetEnumerator() { return Fetch().GetEnumerator(); }
    }

    public class MongoCursor<TDocument> : MongoCursor, IEnumerable<TDocument>
    {
        internal MongoCursor(MongoCollection collection, BsonDocument query, int limit = 0) : base(collection, query, limit) { }

        public MongoCursor<TDocument> SetSortOrder(params string[] keys) { Sort = new BsonArray(keys); return this; }

        public IEnumerator<TDocument> GetEnumerator() { return Fetch().Select(d => BsonSerializer.Deserialize<TDocument>(d)).GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}

namespace MongoDB.Driver.Builders
{
    public static class Query
    {
        public static IMongoQuery EQ(string name, BsonValue value) { return new QueryDocument(name, value); }
        public static IMongoQuery NotIn(string name, BsonArray values) { return new QueryDocument(name, new BsonDocument("$nin", values)); }

        // Merges the conditions into one query document, as the 1.x builder does.
        public static IMongoQuery And(params IMongoQuery[] queries)
        {
            var query = new QueryDocument();
            foreach (BsonDocument q in queries) query.AddRange(q);
            return query;
        }
    }
}
