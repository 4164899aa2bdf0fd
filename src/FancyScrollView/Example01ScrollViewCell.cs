/*
 * Draws one voucher cell: UpdateContent reads the cell's message as an index and picks a ticket
 * sprite and redeemed marker from PlayerPrefs, while UpdatePosition holds a paused scroll
 * animation at the given position.
 */
using UnityEngine;
using UnityEngine.UI;

namespace FancyScrollView
{
    /// <summary>
    /// Example 01 Cell
    /// </summary>
    public class Example01ScrollViewCell : FancyScrollViewCell<Example01CellDto>
    {
        [SerializeField] Animator animator = default;
        [SerializeField] Text message = default;
        [SerializeField] Image TicketShow = default;
        [SerializeField] GameObject 已兌換 = default;
        [SerializeField] Sprite[] Ticket;
        public Example01Scene ScriptControl;

        static class AnimatorHash
        {
            public static readonly int Scroll = Animator.StringToHash("scroll");
        }
        private void Start()
        {
            ScriptControl = GetComponentInParent<Example01Scene>();
        }
        float currentPosition = 0;

        public override void UpdateContent(Example01CellDto itemData)
        {
            // For example, 1024 by 768 gives 1.33, which is below 1.65, so the ticket is resized
            // to 500 by 666.
            float ScreenHW = Screen.height * 1.0f / (Screen.width*1.0f);

            if (ScreenHW < 1.65f)
            {
                TicketShow.GetComponent<RectTransform>().sizeDelta = new Vector2(500, 666);
            }
            // This is hidden on each update because the branches below only ever turn it on.
            已兌換.SetActive(false);

            // int.Parse throws on a non-numeric message; any value other than 1 takes the voucher
            // 0 branch.
            if (int.Parse(itemData.Message) == 1)
            {
                if (PlayerPrefs.GetInt("TreasureSecond") == 2)
                {
                    TicketShow.sprite = Ticket[2];

                    if (PlayerPrefs.GetInt("兌換券_" + 1 + "_成功兌換") != 0)
                    {
                        已兌換.SetActive(true);
                    }
                }
                else
                {
                    TicketShow.sprite = Ticket[1];
                }
            }
            else
            {
                if (PlayerPrefs.GetInt("兌換券_" + 0 + "_成功兌換") != 0)
                {
                    已兌換.SetActive(true);
                }
                TicketShow.sprite = Ticket[0];
            }
        }

        // GameObject が非アクティブになると直前のアニメーション状態に戻ってしまうため
        // 現在位置を保持しておいて OnEnable のタイミングで現在位置に合わせた Animation を再生する
        public override void UpdatePosition(float position)
        {
            currentPosition = position;

            // Speed 0 freezes the scroll state at a normalized time equal to the position, so the
            // scroll position drives the animation frame.
            animator.Play(AnimatorHash.Scroll, -1, position);
            animator.speed = 0;
        }

        void OnEnable() => UpdatePosition(currentPosition);
    }
}
