// Replaces ProCamera2D's rooms extension: a list of rooms, the current one bounding the camera.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
    [Serializable]
    public class Room
    {
        public string ID;
        public Rect Dimensions; // x, y: the room's centre
    }

    public class ProCamera2DRooms : MonoBehaviour
    {
        public List<Room> Rooms = new List<Room>();
        public int CurrentRoomIndex = -1;

        public void EnterRoom(string roomID, bool useTransition, bool force)
        {
            EnterRoom(Rooms.FindIndex(r => r.ID == roomID), useTransition, force);
        }

        // No transition is animated: the camera jumps into the room.
        public void EnterRoom(int roomIndex, bool useTransition, bool force)
        {
            if (roomIndex < 0 || roomIndex >= Rooms.Count)
            {
                Debug.LogWarning("ProCamera2DRooms: no room " + roomIndex);
                return;
            }
            if (roomIndex == CurrentRoomIndex && !force)
                return;
            CurrentRoomIndex = roomIndex;
            Vector2 p = Clamp(transform.position);
            transform.position = new Vector3(p.x, p.y, transform.position.z);
        }

        /// <summary>
        /// Only the camera's centre is held inside the room, so up to half the view can show beyond
        /// its edges; ProCamera2D's rooms bound the view itself.
        /// </summary>
        internal Vector2 Clamp(Vector2 p)
        {
            if (CurrentRoomIndex < 0 || CurrentRoomIndex >= Rooms.Count)
                return p;
            Rect r = Rooms[CurrentRoomIndex].Dimensions;
            return new Vector2(Mathf.Clamp(p.x, r.x - r.width / 2, r.x + r.width / 2),
                Mathf.Clamp(p.y, r.y - r.height / 2, r.y + r.height / 2));
        }
    }
}
