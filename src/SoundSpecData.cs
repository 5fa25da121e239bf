/*
 * Plays an object's sounds in response to its events. It plays a looping sound once the object is
 * placed in a scene, a sound on creation, and, whenever an animation is set, the sound keyed by
 * the animation's blend or id plus "Sound". soundAnimation remembers the last name looked up, so
 * setting the same animation again does not replay its sound. OnAnimationFinished clears that
 * name. Sounds go out through the object's internal play events, and SetupAudio copies the spec's
 * distances onto a visual's audio source.
 */
using UnityEngine;

public class SoundSpecData : ObjectDataChild
{
    SoundSpec spec;
    string soundAnimation;

    public override void RegisterCallbacks()
    {
        o.RegisterDo(this, Events.PostAssignToGameScene, PostAssignToGameScene);
        o.RegisterDo(this, Events.Create, Create);
        o.RegisterDo<AnimationData>(this, Events.AnimationHasBeenSet, AnimationHasBeenSet);
        o.RegisterDo<AnimationData,int>(this, Events.SetAnimationByIndex, SetAnimationByIndex);
        o.RegisterDo(this, Events.OnAnimationFinished, OnAnimationFinished);

        o.RegisterDo<string>(this, Events.PlaySound, PlaySound);

        o.RegisterDo<VisualObject>(this, Events.SetupAudio, SetupAudio);

        spec = o.GetSpec().sound;
    }

    /// <summary>
    /// Plays through the backbone directly rather than through the object's events.
    /// </summary>
    public void PlayPlaceSound(VisualObject vo)
    {
        if (spec.placeSound != null)
        {
            SingletonPrefab<Backbone>.instance.PlaySound(SoundData.Create(spec.placeSound));
        }
    }

    private void PostAssignToGameScene()
    {
        if(spec.loopSound != null)
        {
            o.Do<SoundData>(Events.PlaySoundInternal, SoundData.Create(spec.loopSound).Loop());
        }
    }

    private void Create()
    {
        if(spec.onCreateSound != null)
        {
            o.Do<SoundData>(Events.PlaySoundInternal, SoundData.Create(spec.onCreateSound));
        }
    }

    private void AnimationHasBeenSet(AnimationData animationData)
    {
        SetAnimationByIndex(animationData, 0);
    }

    /// <summary>
    /// blendId takes precedence over id. soundAnimation is updated even when no matching sound
    /// exists, so the lookup is not retried until the name changes or the animation finishes.
    /// </summary>
    private void SetAnimationByIndex(AnimationData animationData, int index)
    {
        if (animationData.blendId != null)
        {
            if(soundAnimation != animationData.blendId)
            {
                soundAnimation = animationData.blendId;
                PlaySoundByIndex(soundAnimation, index);
            }
        }
        else
        {
            if(soundAnimation != animationData.id)
            {
                soundAnimation = animationData.id;
                PlaySoundByIndex(soundAnimation, index);
            }
        }
    }

    private void SetupAudio(VisualObject vo)
    {
        //should not set ones if there is no sound file
        if(spec.soundsByName.Count == 1 && spec.soundsByName.ContainsKey("placeSound"))
        {
            return;
        }

        // A null visual is ignored. Otherwise its audio source takes the spec's min and max
        // distances.
        if (vo != null)
        {
            vo.audioSource.minDistance = spec.minDistance;
            vo.audioSource.maxDistance = spec.maxDistance;
        }
    }

    private void PlaySound(string soundId)
    {
        PlaySoundByIndex(soundId, 0);
    }

    /// <summary>
    /// The key is the name plus "Sound", so PlaySound("talk") plays talkSound. A missing key plays
    /// nothing.
    /// </summary>
    private void PlaySoundByIndex(string soundAnimation, int index)
    {
        string sound;
        if(spec.soundsByName.TryGetValue(soundAnimation + "Sound", out sound))
        {
            if(sound != null)
            {
                o.Do<SoundData,int>(Events.PlaySoundByIndexInternal, SoundData.Create(sound), index);
            }
        }
    }

    /// <summary>
    /// Clearing the name lets the next set of the same animation play its sound again.
    /// </summary>
    private void OnAnimationFinished()
    {
        soundAnimation = null;
    }
}
