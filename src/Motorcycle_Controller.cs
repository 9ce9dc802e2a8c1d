using UnityEngine;

/// <summary>
/// On the bike prefab. It stays still until UnFreezeWheels, then rides along the track (+x) from the
/// flags MenuManager sets, without a physics engine: accelerate gathers speed, brake takes it back
/// to a stop, left and right lean the body, and jump hops when the bike is on the ground.
/// </summary>
public class Motorcycle_Controller : MonoBehaviour {
	public static Motorcycle_Controller Instance;

	public bool accelerate;
	public bool brake;
	public bool left;
	public bool right;
	public bool leftORright;
	public bool jump;
	public GameObject body;

	const float acceleration = 10f;
	const float braking = 20f;
	const float maxSpeed = 30f;
	const float leanAngle = 20f;
	const float jumpSpeed = 6f;

	bool frozen = true;
	float speed;
	float lift;
	float ground;

	void Awake()
	{
		Instance = this;
	}

	public void UnFreezeWheels()
	{
		frozen = false;
		ground = transform.position.y;
	}

	void Update()
	{
		if (frozen)
			return;

		if (accelerate)
			speed = System.Math.Min (speed + acceleration * Time.deltaTime, maxSpeed);
		if (brake)
			speed = System.Math.Max (speed - braking * Time.deltaTime, 0f);

		float lean = 0f;
		if (leftORright)
			lean = left ? leanAngle : right ? -leanAngle : 0f;
		body.transform.localEulerAngles = new Vector3 (0f, 0f, lean);

		if (jump && MenuManager.Instance._IsOnGround) {
			jump = false;
			lift = jumpSpeed;
			MenuManager.Instance.OffGround ();
		}

		Vector3 position = transform.position;
		position.x += speed * Time.deltaTime;
		if (!MenuManager.Instance._IsOnGround) {
			position.y += lift * Time.deltaTime;
			lift -= 9.81f * Time.deltaTime;
			if (position.y <= ground) {
				position.y = ground;
				MenuManager.Instance.OnGround ();
			}
		}
		transform.position = position;
	}
}
