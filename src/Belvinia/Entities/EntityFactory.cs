using System;
using System.Collections.Generic;

namespace Belvinia.Entities
{
    /// <summary>
    /// Builds entities from the platform's JSON replies.
    /// </summary>
    public static class EntityFactory<T> where T : DictionaryBasedEntity, new()
    {
        /// <summary>
        /// One entity from a JSON object; throws JSONDeserializationException on text that is not one.
        /// </summary>
        public static T Create(string json)
        {
            var data = JSONConverter.ToObject(json) as Dictionary<string, object>;
            if (data == null)
            {
                throw new JSONDeserializationException("Expected a JSON object for " + typeof(T).Name + ": " + json, null);
            }
            return FromDictionary(data);
        }

        /// <summary>
        /// Entities from a JSON array of objects.
        /// </summary>
        public static T[] CreateArray(string json)
        {
            var list = JSONConverter.ToObject(json) as List<object>;
            if (list == null)
            {
                throw new JSONDeserializationException("Expected a JSON array of " + typeof(T).Name + ": " + json, null);
            }
            var result = new List<T>();
            foreach (object item in list)
            {
                var data = item as Dictionary<string, object>;
                if (data != null)
                {
                    result.Add(FromDictionary(data));
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Like Create, but a failure is reported to errorCallback and gives null.
        /// </summary>
        public static T CreateOrDefault(string json, Action<Exception> errorCallback = null)
        {
            try
            {
                return Create(json);
            }
            catch (Exception e)
            {
                CallbackTools.NotifyError(e, errorCallback);
                return default(T);
            }
        }

        public static T FromDictionary(Dictionary<string, object> data)
        {
            var entity = new T();
            entity.Data = data;
            return entity;
        }
    }
}
