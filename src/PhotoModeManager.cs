/*
 * Builds a photo gallery as a grid of thumbnail buttons from a database each time the object is
 * enabled. Clicking a thumbnail opens the full image by tweening it from that thumbnail's
 * rectangle to its final size at the centre of the viewer. A cancel routed in through
 * HandleCancelInput tweens it back onto the remembered thumbnail and then restores the grid with
 * that thumbnail selected. The isAnimating flag blocks opening and closing while either tween
 * runs, and currentState tells the caller whether a cancel was consumed.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using NaughtyAttributes;
using System.Collections.Generic;
using UnityEngine.EventSystems; // EventSystemを使用するために追加

//フォトモードを管理するクラスの実装
public class PhotoModeManager : MonoBehaviour
{
    // フォトモードの状態を定義するenum
    private enum State
    {
        Thumbnail, // サムネイル表示中
        FullView   // 全画面表示中
    }

    // 現在のフォトモードの状態
    private State currentState;

    #region Editor Fields

    [Header("データベース")]
    [SerializeField]
    private PhotoDatabase photoDatabase;

    [Header("UIパーツ")]
    [SerializeField]
    private GameObject thumbnailScrollView; // サムネイルScrollView

    /// <summary>
    /// Its rectangle is the coordinate space for the open and close tweens and the area that
    /// auto-sized images are fitted into.
    /// </summary>
    [SerializeField]
    private GameObject fullImageViewer;

    [SerializeField]
    private Image fullImage;

    [Header("プレハブ")]
    [SerializeField]
    private Button thumbnailPrefab;

    [SerializeField]
    private Transform contentParent;

    #endregion

    /// <summary>
    /// Set by a click and used as the close tween's target and for reselection; cleared on every
    /// enable.
    /// </summary>
    private GameObject lastSelectedThumbnail;

    // アニメーション中かどうかを判定するフラグ
    private bool isAnimating = false;

    // このスクリプトが有効になるたびに呼ばれるメソッド
    private void OnEnable()
    {
        // ギャラリーを初期化（サムネイル生成）
        InitializeGallery();
        
        // サムネイル表示にUIをリセット
        ShowThumbnailView();
    }

    // サムネイルを生成し、適切な場所に配置するメソッド
    private void InitializeGallery()
    {
        // 選択状態をリセット
        lastSelectedThumbnail = null;

        // 既存のサムネイルをすべて削除
        for (int i = contentParent.childCount - 1; i >= 0; i--)
        {
            // Detaching before Destroy matters because Destroy is deferred. The old child leaves
            // childCount at once, so ShowThumbnailView, later in the same OnEnable, selects a new
            // thumbnail.
            Transform child = contentParent.GetChild(i);
            child.SetParent(null);
            Destroy(child.gameObject);
        }

        // データベースが設定されているか、画像が1枚以上あるかを確認
        if (photoDatabase == null || photoDatabase.items.Count == 0)
        {
            Debug.LogWarning("PhotoDatabaseに画像が設定されていません。");
            // With no database or no items the grid stays empty, and ShowThumbnailView then has
            // nothing to select.
            return;
        }
        List<Button> generatedThumbnails = new List<Button>();

        // データベースの画像リスト数だけループを実行
        for (int i = 0; i < photoDatabase.items.Count; i++)
        {
            Sprite image = photoDatabase.items[i].image;
            // プレハブからサムネイルを生成し、Contentの子オブジェクトにする
            Button thumbnailInstance = Instantiate(thumbnailPrefab, contentParent);

            // 生成したサムネイルの画像コンポーネントに、対応する画像を割り当てる
            Image thumbnailImage = thumbnailInstance.GetComponent<Image>();
            thumbnailImage.sprite = image;
            // アスペクト比を維持する
            thumbnailImage.preserveAspect = true;

            // ボタンのクリックイベントに、対応する処理を登録する
            int index = i;
            // 明示的にローカル変数に代入して確定的なオブジェクトにする
            GameObject capturedSelf = thumbnailInstance.gameObject;
            // Copies taken inside the loop, so each button passes its own index and object.
            thumbnailInstance.onClick.AddListener(() => OnThumbnailClicked(capturedSelf, index));
            
            generatedThumbnails.Add(thumbnailInstance);
        }

        // 一段に5個並んでいる前提でナビゲーションを設定
        for (int i = 0; i < generatedThumbnails.Count; i++)
        {
            Navigation nav = generatedThumbnails[i].navigation;
            nav.mode = Navigation.Mode.Explicit;
            nav.selectOnLeft = (i > 0) ? generatedThumbnails[i - 1] : generatedThumbnails[generatedThumbnails.Count - 1];
            nav.selectOnRight = (i < generatedThumbnails.Count - 1) ? generatedThumbnails[i + 1] : generatedThumbnails[0];
            nav.selectOnUp = (i >= 5) ? generatedThumbnails[i - 5] : null;
            nav.selectOnDown = (i + 5 < generatedThumbnails.Count) ? generatedThumbnails[i + 5] : null;
            // Five per row with left and right wrapping. Example with 12 thumbnails: index 7 goes
            // up to 2 and has no down link because 12 is past the end, and index 11 goes right to
            // 0. Navigation is a struct, so it is written back.
            generatedThumbnails[i].navigation = nav;
        }
    }

    // サムネイルがクリックされたときに呼び出されるメソッド  
    // パラメータにはクリックされたサムネイルのGameObjectとデータベースのインデックスを受け取る
    private void OnThumbnailClicked(GameObject thumbnailObject, int imageIndex)
    {
        // 決定SEを再生
        SoundManager.Instance.PlaySFX((int)AudioChannel.SFX, 110);

        // 選択状態を記憶
        lastSelectedThumbnail = thumbnailObject;

        // UIを切り替えて全画面表示を開始
        ShowFullImageView(imageIndex);
    }
    
    // 全画面表示のUIを表示するメソッド（演出開始などのトリガー）
    private void ShowFullImageView(int index)
    {
        // While a tween runs the open is dropped, although OnThumbnailClicked has already played
        // its sound and updated lastSelectedThumbnail.
        if (isAnimating) return;

        // データベースから情報を取得
        Sprite imageToDisplay = photoDatabase.items[index].image; // Spriteを取得
        // Vector2.zero means no size was given, and the image is fitted to the viewer below.
        Vector2 displaySize = photoDatabase.items[index].displaySize; // 表示サイズを取得

        // 状態をFullViewに変更
        currentState = State.FullView;
        fullImageViewer.SetActive(true);
        fullImage.sprite = imageToDisplay;
        
        RectTransform targetRect = fullImage.GetComponent<RectTransform>();
        RectTransform thumbnailRect = lastSelectedThumbnail.GetComponent<RectTransform>();
        RectTransform fullViewRect = fullImageViewer.GetComponent<RectTransform>();

        // アンカーとピボットを統一して計算を安定させる
        targetRect.anchorMin = new Vector2(0.5f, 0.5f);
        targetRect.anchorMax = new Vector2(0.5f, 0.5f);
        // Centred anchors and pivot make localPosition zero the centre and sizeDelta the actual
        // size.
        targetRect.pivot = new Vector2(0.5f, 0.5f);

        // サムネイルのワールド座標からアニメーション開始位置用のローカル座標に変換
        Vector3 targetLocalPos = fullViewRect.InverseTransformPoint(thumbnailRect.position);

        Vector2 startSize = thumbnailRect.rect.size;

        // 終わったときの大きさを解決する
        // データベースですでに指定してるサイズか、自動計算したサイズ
        Vector2 endSize;

        if (displaySize != Vector2.zero)
        {
            // Inspectorで指定したサイズがあればそれを利用
            endSize = displaySize;
        }
        else
        {
            // 親UIのサイズ
            float fullViewWidth = fullViewRect.rect.width;
            float fullViewHeight = fullViewRect.rect.height;

            // 画像のアスペクト比
            float imageAspect = imageToDisplay.bounds.size.x / imageToDisplay.bounds.size.y;
            float fullViewAspect = fullViewWidth / fullViewHeight;

            // Fits the image inside the viewer. Example: a 1920x1080 viewer (aspect about 1.78)
            // with a 4:3 image (1.33) is height-bound and gives 1440x1080, while an image of
            // aspect 2.0 is width-bound and gives 1920x960.
            if (imageAspect > fullViewAspect)
            {
                endSize = new Vector2(fullViewWidth, fullViewWidth / imageAspect);
            }
            else
            {
                endSize = new Vector2(fullViewHeight * imageAspect, fullViewHeight);
            }
        }
        
        // 位置＆サイズを瞬間移動
        targetRect.localPosition = targetLocalPos;
        // Starts exactly over the thumbnail so the 0.1-second tween appears to grow the thumbnail
        // into the full image.
        targetRect.sizeDelta = startSize;

        isAnimating = true;

        // 画像の位置まで戻してあげることで拡大する演出が入る
        Sequence seq = DOTween.Sequence(); // 複数のTweenをまとめて管理する
        seq.Append(targetRect.DOSizeDelta(endSize, 0.1f, false).SetEase(Ease.OutQuad));
        seq.Join(targetRect.DOLocalMove(Vector3.zero, 0.1f, false).SetEase(Ease.OutQuad));
        
        // アニメーション完了後に行う処理
        seq.OnComplete(() =>
        {
            // The grid is hidden only after the grow finishes, so it stays visible behind the
            // expanding image.
            thumbnailScrollView.SetActive(false); // アニメーション終了時にサムネイルを非表示にする
            isAnimating = false;
        }); 
    }
    
    // サムネイル表示のUIに戻すメソッド
    private void ShowThumbnailView()
    {
        // 状態をThumbnailに戻す
        currentState = State.Thumbnail;
        thumbnailScrollView.SetActive(true);
        fullImageViewer.SetActive(false);

        // 記憶していたサムネイルが選択状態であるようにEventSystemを更新
        if (lastSelectedThumbnail != null)
        {
            // Keeps the cursor on the photo just closed, or on the first thumbnail after a fresh
            // build.
            EventSystem.current.SetSelectedGameObject(lastSelectedThumbnail);
        }
        else
        {
            // 初めて開いた時などは先頭を選択
            if(contentParent.childCount > 0)
                EventSystem.current.SetSelectedGameObject(contentParent.GetChild(0).gameObject);
        }
    }

    // ルーター(PhotoModeRouter)から、キャンセル入力を処理するメソッド
    public bool HandleCancelInput()
    {
        // Returns true whenever the full view is showing, including during a tween where nothing
        // happens, so the caller does not also treat the cancel as leaving the mode.
        if (currentState == State.FullView)
        {
            if (isAnimating) return true;
            // キャンセルSEを再生
            SoundManager.Instance.PlaySFX((int)AudioChannel.SFX, (int)SFXType.CANCEL);
            CloseFullImageView();
            return true; // フルビュー表示中だったのでアクションを処理し、trueを返す
        }
        return false; // サムネイル表示中だったのでアクションを処理せず、falseを返す
    }

    // 全画面表示を閉じてサムネイルに戻すメソッド
    private void CloseFullImageView()
    {

        // サムネイルViewをアニメーション開始直前に再表示しておくことで演出の目くらましになる
        thumbnailScrollView.SetActive(true);

        RectTransform currentFullImageRect = fullImage.GetComponent<RectTransform>();
        RectTransform thumbnailRect = lastSelectedThumbnail.GetComponent<RectTransform>();
        RectTransform fullViewRect = fullImageViewer.GetComponent<RectTransform>();

        // 目標のローカル座標を計算
        Vector3 targetLocalPos = fullViewRect.InverseTransformPoint(thumbnailRect.position);
        // The tween shrinks back to the thumbnail's current position and size, so the image lands
        // exactly on the thumbnail it came from.
        Vector2 targetSize = thumbnailRect.rect.size;

        isAnimating = true;

        // 大きさと座標を補間して縮小するDOTween.Sequenceでアニメーションを再生
        Sequence seq = DOTween.Sequence(); // 複数のTweenをまとめて管理する
        seq.Append(currentFullImageRect.DOSizeDelta(targetSize, 0.1f, false).SetEase(Ease.OutQuad));
        seq.Join(currentFullImageRect.DOLocalMove(targetLocalPos, 0.1f, false).SetEase(Ease.OutQuad));

        // アニメーション完了後に行う処理
        seq.OnComplete(() =>
        {
            // Only after the shrink does the viewer hide, the state return to Thumbnail and the
            // thumbnail get reselected.
            ShowThumbnailView(); // サムネイルViewを再表示
            isAnimating = false;
        });
    }
}
