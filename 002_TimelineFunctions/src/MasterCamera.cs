/*
 * Wraps the ProCamera2DRooms component on the same object, cached in Awake so it is ready when
 * Start enters room 0. Callers can switch rooms by id or index.
 */
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;

public class MasterCamera : MonoBehaviour {
    private ProCamera2DRooms rooms;

    void Awake() {
        rooms =GetComponent<ProCamera2DRooms>();
    }

    void Start() {
        rooms.EnterRoom(0,false,false);
    }

    public void EnterRoom(string roomID) {
        rooms.EnterRoom(roomID,true,false);
    }

    public void EnterRoom(int roomIndex) {
        rooms.EnterRoom(roomIndex, true, false);
    }

}
