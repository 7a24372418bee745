/*
 * Saves a local game as two things: the control type of each player seat and the list of completed
 * orders. It writes them with BinaryFormatter to a file under Unity's persistent data path. Sync
 * captures the state from a ControlManager and SaveFile writes it to disk. LoadFile reads it back
 * through a binder that limits which types the file may name, and DeleteFile clears both the
 * in-memory data and the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

namespace Calvabex.GemRush {
    [Serializable]
    public class GemRushSave {
        /// <summary>
        /// Holds one entry per seat, in the same seat order as ControlManager.controllerForPlayer.
        /// </summary>
        public List<PlayerControlType> controlTypes;
        public List<Order> orders;
    }

    public class LocalSave {
        public string filename;
        public GemRushSave data { get; protected set; }

        public LocalSave(string filename = "localSave.dat") {
            this.filename = filename;
            data = null;
        }

        /// <summary>
        /// ControlManager.controllerForPlayer must already be set by one of its Init calls. The
        /// completed orders are kept as the same list object, so any changes made to that list
        /// before SaveFile are written too.
        /// </summary>
        public void Sync(ControlManager controlMgr, List<Order> completedOrders) {
            data = new GemRushSave();
            data.controlTypes = new List<PlayerControlType>();
            foreach (PlayerController con in controlMgr.controllerForPlayer) {
                data.controlTypes.Add(con.controlType);
            }
            data.orders = completedOrders;
        }

        public void SaveFile() {
            if (data == null) {
                UnityEngine.Debug.LogWarning("Nothing to save");
                return;
            }
            string path = GetPath();
            // FileMode.Create overwrites any existing save.
            using (FileStream file = File.Open(path, FileMode.Create)) {
                BinaryFormatter bf = new BinaryFormatter();
                bf.Serialize(file, data);
                file.Close();
            }
        }

        public bool LoadFile() {
            string path = GetPath();
            if (!File.Exists(path)) {
                return false;
            }
            // Any read or type error, including a type the binder rejects, makes this return false
            // and leaves data as it was.
            try {
                using (FileStream file = File.OpenRead(path)) {
                    BinaryFormatter bf = new BinaryFormatter();
                    bf.Binder = new SaveBinder();
                    data = (GemRushSave)bf.Deserialize(file);
                    file.Close();
                }
            } catch (Exception e) {
                UnityEngine.Debug.LogError("Error loading local save file: " + e.ToString());
                return false;
            }
            return true;
        }

        public bool DeleteFile() {
            // The in-memory data is cleared even when no file exists; the return value says only
            // whether a file was deleted.
            data = null;
            string path = GetPath();
            if (File.Exists(path)) {
                File.Delete(path);
                return true;
            }
            return false;
        }

    public string GetPath() {
        return Application.persistentDataPath + "/" + filename;
    }

        // Only lets the save file name the game's own types and plain data types
        private class SaveBinder : SerializationBinder {
            public override Type BindToType(string assemblyName, string typeName) {
                Type type = Type.GetType(typeName + ", " + assemblyName);
                if (type == null || !IsAllowed(type)) {
                    throw new SerializationException("Type not allowed in save file: " + typeName);
                }
                return type;
            }

            private static bool IsAllowed(Type type) {
                if (type.IsArray) {
                    // Arrays and closed generic types are judged by their parts. For example,
                    // List<PlayerControlType> passes only because List<> is in
                    // System.Collections.Generic and its argument is an enum.
                    return IsAllowed(type.GetElementType());
                }
                if (type.IsGenericType && !type.IsGenericTypeDefinition) {
                    if (!IsAllowed(type.GetGenericTypeDefinition())) {
                        return false;
                    }
                    foreach (Type arg in type.GetGenericArguments()) {
                        if (!IsAllowed(arg)) {
                            return false;
                        }
                    }
                    return true;
                }
                if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime)) {
                    return true;
                }
                if (type.Assembly == typeof(GemRushSave).Assembly) {
                    return true;
                }
                // Core-library types outside System.Collections.Generic are refused.
                if (type.Assembly == typeof(object).Assembly) {
                    return type.Namespace == "System.Collections.Generic";
                }
                // Types from any other assembly pass only when their namespace equals, or sits
                // under, the first segment of GemRushSave's namespace, for example Calvabex or
                // Calvabex.GemRush.
                string root = typeof(GemRushSave).Namespace.Split('.')[0];
                return type.Namespace != null && (type.Namespace == root || type.Namespace.StartsWith(root + "."));
            }
        }
}
}
