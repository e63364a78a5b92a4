/*
 * Singleton MonoBehaviour that plays UI reward animations: coins and diamonds fly in growing
 * batches from the origin to their counters, and single red-packet, locket and phone icons fly to
 * their targets. It also plays pooled or round-robin particle systems for trails and bursts. Awake
 * registers Instance, so callers reach the component through that static field. Each fly animation
 * first moves its container to the last sibling so it draws above other UI. DOTween completion
 * callbacks hide the icon and, for coins, diamonds and red packets, restart the matching counter
 * sequence.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class EffectManager : MonoBehaviour
{

    [SerializeField] private Transform _traDiamonds;
    [SerializeField] private Transform _traPhone;
    [SerializeField] private Transform _traRedEp;
    [SerializeField] private Transform _traLocket;

    [SerializeField] private Transform _traRedEpPos;
    [SerializeField] private Transform _traCoin;
    [SerializeField] private Transform _traCoinPos;
    [SerializeField] private Transform _traDiamondPos;
    [SerializeField] private Transform _traPhonePos;
    [SerializeField] private Transform _traGoldPos;

    [SerializeField] private ParticleSystem _particleCaidai;
    [SerializeField] private ParticleSystem[] _particleListA;
    [SerializeField] private ParticleSystem[] _particleListB;

    public Transform _traA;
    public Transform _traB;

    private Transform _traMainCoin;
    private Transform _traMainDiamond;
    private Transform _traMainRed;
    private Transform _traMainLocket;
    public Transform[] _lstCoinEft;
    private Image[] _lstDiamond;
    private Transform _phone;
    private Transform _redep;
    private Transform _locket;

    public static EffectManager Instance;

    /// <summary>
    /// Wrap limit for the round-robin index in PlayParticleA; _curParIndexA resets to 0 once it
    /// reaches this value.
    /// </summary>
    int _particleACount = 0;
    int _particleBCount = 0;

    int _curParIndexA = 0;
    int _curParIndexB = 0;

    /// <summary>
    /// Counter sequences restarted from completion callbacks each time a diamond, coin or red
    /// packet arrives.
    /// </summary>
    Sequence _seqDia, _seqCoin, _seqRed;
    /// <summary>
    /// Registers this component as the static Instance; if several exist, the last one to wake
    /// wins.
    /// </summary>
    void Awake() {
        Instance = this;
    }

    /// <summary>
    /// Uses the first inactive entry of _particleListA as a pooled trail, moves it from startPos to
    /// endPos in 0.5 s, then frees it. If every entry is active, nothing plays.
    /// </summary>
    IEnumerator TrailEffect(Vector3 startPos, Vector3 endPos){
        int index = -1;
        for (int i = 0; i < _particleListA.Length; i++)
        {
            if (!_particleListA[i].gameObject.activeSelf)
            {
				index = i;
                ParticleSystem ps = _particleListA[i];
                ps.gameObject.SetActive(true);
                ps.transform.position = startPos;
                ps.Play();
                // Stopping here only ends emission; the object stays active, and so counts as in
                // use, until the coroutine frees it 1 s after start, 0.5 s after arrival.
                ps.transform.DOMove(endPos, 0.5f).onComplete = () =>
                {
                    ps.Stop();
                };
                break;
            }
        }

        if(index >= 0){
            yield return WaitforUtils.WaitForSeconds(1f);
            _particleListA[index].gameObject.SetActive(false);
        }
    }

    public void PlayTrail(Vector3 startPos, Vector3 endPos){
        // Runs as a coroutine because freeing the pooled trail needs the 1 s wait.
        StartCoroutine(TrailEffect(startPos, endPos));
    }

    public void InitEffect(Transform tCoin,Transform tDiamond,Transform tRed){
    }

    public void SetLastOrder(){
        _traCoin.SetAsLastSibling();
    }

    /// <summary>
    /// Launches coins in batches that double in size, each batch taking n+1 = i+2 coins. With 10
    /// coins the batches are 2 (i 0–1), then 4 (i 2–5), then the last 4, cut short by the i &gt;=
    /// count check. A random 0.1–0.3 s pause follows each batch.
    /// </summary>
    public IEnumerator CoinEffectEnum(){
        AudioManager.Instance.PlayOneShot("SE_diamonds");
        _traCoin.SetAsLastSibling();
        int count = _lstCoinEft.Length;
        var endpos = _traCoinPos.localPosition;
        for(int i = 0; i < count;){
            int n = i + 1;
            for(int j = 0; j <= n; j ++){
                if(i >= count) break;
                var t = _lstCoinEft[i%count];
                t.gameObject.SetActive(true);
                // Random.Range with ints excludes the max, so each coin scatters to an offset from
                // -200 to 149 on each axis before flying to the counter.
                int x = UnityEngine.Random.Range(-200, 150);
                int y = UnityEngine.Random.Range(-200,150);
                t.transform.localPosition = Vector3.zero;
                var seq = DOTween.Sequence();
                seq.Append(t.transform.DOLocalMove(new Vector3(x, y), 0.5f));
                // Path: 0.5 s scatter, 0.2 s pause, 0.4 s flight, so each coin lands 1.1 s after
                // launch.
                seq.Append(t.transform.DOLocalMove(endpos, 0.4f).SetDelay(0.2f));


                // Each arrival hides the coin and replays _seqCoin, once per coin.
                seq.onComplete = () => {
                    t.gameObject.SetActive(false);
                    _seqCoin.Restart();
                };

                i ++;
            }

            yield return WaitforUtils.WaitForSeconds(UnityEngine.Random.Range(0.1f,0.3f));
        }            


    }      

    /// <summary>
    /// Uses the same batching as CoinEffectEnum, and also shakes the main diamond icon as each diamond
    /// arrives.
    /// </summary>
    IEnumerator Diamond(){
        AudioManager.Instance.PlayOneShot("SE_diamonds");
        _traDiamonds.SetAsLastSibling();
        int count = _lstDiamond.Length;
        var endpos = _traDiamondPos.localPosition;
        for(int i = 0; i < count;){
            int n = i + 1;
            for(int j = 0; j <= n; j ++){
                if(i >= count) break;
                var t = _lstDiamond[i%count];
                t.gameObject.SetActive(true);
                int x = UnityEngine.Random.Range(-200, 150);
                int y = UnityEngine.Random.Range(-200,150);
                t.transform.localPosition = Vector3.zero;
                var seq = DOTween.Sequence();
                seq.Append(t.transform.DOLocalMove(new Vector3(x, y), 0.5f));
                seq.Append(t.transform.DOLocalMove(endpos, 0.4f).SetDelay(0.2f));


                seq.onComplete = () => {
                    t.gameObject.SetActive(false);
                    _traMainDiamond.DOShakeScale(0.1f, 0.1f);
                    _seqDia.Restart();
                };

                i ++;
            }

            yield return WaitforUtils.WaitForSeconds(UnityEngine.Random.Range(0.1f,0.3f));
        }            


    }

    /// <summary>
    /// Fade (0.4 s delay + 0.6 s) and move (0.2 s delay + 0.8 s) both end at 1.0 s, so the packet
    /// becomes invisible as it reaches the target.
    /// </summary>
    public void RedEpEffect(int count){
        _traRedEp.SetAsLastSibling();
        Vector3 endpos = _traRedEpPos.localPosition ;
        _redep.gameObject.SetActive(true);
        _redep.transform.localPosition = Vector3.zero;
        Image img = _redep.GetComponent<Image>();
        img.color = Color.white;
        img.DOFade(0f, 0.6f).SetDelay(0.4f);


        var seq = DOTween.Sequence();
        seq.Append(_redep.transform.DOLocalMove(endpos, 0.8f).SetDelay(0.2f));


        // Cash of count is added only in this completion callback, so the balance changes when the
        // packet lands, not when the method is called.
        seq.onComplete = () => {
            _redep.gameObject.SetActive(false);
            UserInfoModel.Instance.AddCash(count);
            _seqRed.Restart();

        };        
    }

    /// <summary>
    /// Same timing as RedEpEffect, ending at the gold position, with no balance change.
    /// </summary>
    public void LocketEffect(){
        _traLocket.SetAsLastSibling();
        Vector3 endpos = _traGoldPos.localPosition ;
        _locket.gameObject.SetActive(true);
        _locket.transform.localPosition = Vector3.zero;
        Image img = _locket.GetComponent<Image>();
        img.color = Color.white;
        img.DOFade(0f, 0.6f).SetDelay(0.4f);


        var seq = DOTween.Sequence();
        seq.Append(_locket.transform.DOLocalMove(endpos, 0.8f).SetDelay(0.2f));


        seq.onComplete = () => {
            _locket.gameObject.SetActive(false);
        };        
    }

    public void PhoneEffect(){
        _traPhone.SetAsLastSibling();
        Vector3 endpos = _traPhonePos.localPosition ;
        var t = _phone;
 
        t.gameObject.SetActive(true);
        int x = UnityEngine.Random.Range(-200, 150);
        int y = UnityEngine.Random.Range(-200,150);
        t.transform.localPosition = Vector3.zero;
        var seq = DOTween.Sequence();
        // After a random 0.3–0.6 s delay the phone flies straight from the origin to the target in
        // 0.2 s, then is hidden.
        seq.Append(t.transform.DOLocalMove(endpos, 0.2f).SetDelay(UnityEngine.Random.Range(0.3f,0.6f)));


        seq.onComplete = () => {
            t.gameObject.SetActive(false);
        };
    }

    public void CoinEffect(){
        StartCoroutine(CoinEffectEnum());
    }

    /// <summary>
    /// Diamonds animate whenever diamond &gt; 0. The phone icon shows only when this is not a coin
    /// reward or coin is not positive, while PhoneNumber grows by phone in every case.
    /// </summary>
    IEnumerator RewardEffect(ComputeStringInt coin, int diamond, int phone, bool isCoin){
        if (diamond > 0)
        {
            StartCoroutine(Diamond());
        }

        if (!isCoin || !(coin > 0))
        {
            if (phone > 0)
            {
                PhoneEffect();
            }            
        }
        UserInfoModel.Instance.PhoneNumber += phone;
        yield return WaitforUtils.WaitForSeconds(1f);

    }

    /// <summary>
    /// Plays the next system in round-robin order: with _particleACount 3 the indices go 0, 1, 2,
    /// 0. The wrap check runs after the increment.
    /// </summary>
    public void PlayParticleA()
    {
        _particleListA[_curParIndexA].Play();
        _curParIndexA++;
        if (_curParIndexA >= _particleACount)
        {
            _curParIndexA = 0;
        }
    }

    public void PlayCaidai()
    {
        _particleCaidai.Play();
    }
}
