/*
 * Exposes one static, parameterless event that any code can subscribe to and raise.
 */
using UnityEngine;

public class SubscriptionEvents {
    
    public static eventWraper updateEvent = new eventWraper();
}
