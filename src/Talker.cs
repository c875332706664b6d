using UnityEngine;

// Placeholder until the TCP connection is written.
public class Talker : MonoBehaviour
{
    public static Talker instance = null;
    public string nonce;

    void Awake()
    {
        instance = this;
    }

    public void SendMsg(FeralEvent ev)
    {
    }
}
