// Stand-in for the native library "arco" that the Arcolib scripts load through DllImport.
// It exports the entry points those scripts declare and does their work with OpenCV 4.6.
#include <opencv2/calib3d.hpp>
#include <opencv2/features2d.hpp>
#include <opencv2/imgcodecs.hpp>
#include <opencv2/imgproc.hpp>
#include <chrono>
#include <cmath>
#include <cstdint>
#include <cstdlib>
#include <cstring>
#include <fstream>
#include <iterator>
#include <map>
#include <vector>

#define ARCO extern "C" __attribute__((visibility("default")))
// C# marshals bool as a 4-byte BOOL, so those values cross as int32_t.
typedef int32_t BOOL;

namespace {

// Default pinhole focal length, in pixels, as a multiple of the frame's larger side.
const float kDefaultFocalLengthPerPixel = 1.0f;
// Key points for a model quality of 1; a model needs a tenth of that to be usable.
const int kFullQualityKeyPoints = 500;
const int kMinKeyPoints = kFullQualityKeyPoints / 10;
const int kMinInliers = 12;
const int32_t kModelMagic = 0x4D465241;  // "ARFM"

struct Vec2 { float x, y; };
struct Quat { float x, y, z, w; };
struct Rect { float x, y, width, height; };

// Layouts of the C# structs (Sequential, Unity's Matrix4x4 column-major).
struct FeaturesSymbol { uint32_t id; int32_t trackingState; Vec2 center; Vec2 corners[4]; float transform[16]; };
struct BarcodeSymbol { uint32_t id; int32_t trackingState; Vec2 center; Vec2 corners[4]; float transform[16]; char data[1024]; };
struct FaceSymbol { uint32_t id; int32_t trackingState; Vec2 center; float transform[16]; };
template <typename T> struct SymbolFrame { int32_t frameNumber; int64_t timestamp; int32_t symbolCount; T symbols[10]; };

struct Calibration { int width, height; float apertureWidth, apertureHeight; float focalPixels; };
struct Options { int maxSymbolsPerFrame, motionTolerance; };

struct Model {
    int width = 0, height = 0;
    std::vector<cv::KeyPoint> keyPoints;
    cv::Mat descriptors;
    bool enabled = true;
};

struct Tracker {
    Calibration* calibration;
    Options* options;
    std::vector<Model*> models;
    std::map<uint32_t, cv::Point2f> lastCenters;
    int frameNumber = 0;
    int lastKeyPoints = 0;
};

cv::Mat Wrap(void* data, int width, int height, int bytesPerPixel)
{
    return cv::Mat(height, width, CV_8UC(bytesPerPixel), data);
}

cv::Mat Grey(const cv::Mat& image)
{
    cv::Mat grey;
    if (image.channels() == 4) cv::cvtColor(image, grey, cv::COLOR_RGBA2GRAY);
    else if (image.channels() == 3) cv::cvtColor(image, grey, cv::COLOR_RGB2GRAY);
    else grey = image;
    return grey;
}

void Detect(const cv::Mat& grey, std::vector<cv::KeyPoint>& keyPoints, cv::Mat& descriptors)
{
    cv::ORB::create(kFullQualityKeyPoints)->detectAndCompute(grey, cv::noArray(), keyPoints, descriptors);
}

void BuildModel(Model* model, const cv::Mat& grey)
{
    model->width = grey.cols;
    model->height = grey.rows;
    Detect(grey, model->keyPoints, model->descriptors);
    model->enabled = true;
}

// Flips in place: 0 none, 1 rows upside down, 2 mirrored, 3 both.
void Flip(cv::Mat image, int mode)
{
    static const int codes[] = {0, 1, -1};
    if (mode < 1 || mode > 3) return;
    cv::flip(image.clone(), image, codes[mode - 1]);
}

template <typename T> void Put(std::vector<char>& out, const T& value)
{
    const char* bytes = reinterpret_cast<const char*>(&value);
    out.insert(out.end(), bytes, bytes + sizeof(T));
}

template <typename T> const char* Get(const char* in, T& value)
{
    std::memcpy(&value, in, sizeof(T));
    return in + sizeof(T);
}

// Header: magic, width, height, key point count, descriptor rows, descriptor columns.
std::vector<char> Serialize(const Model* model)
{
    std::vector<char> out;
    int32_t header[] = {kModelMagic, model->width, model->height, (int32_t)model->keyPoints.size(),
        model->descriptors.rows, model->descriptors.cols};
    Put(out, header);
    for (const cv::KeyPoint& k : model->keyPoints) {
        float values[] = {k.pt.x, k.pt.y, k.size, k.angle, k.response};
        Put(out, values);
        Put(out, (int32_t)k.octave);
    }
    cv::Mat descriptors = model->descriptors.isContinuous() ? model->descriptors : model->descriptors.clone();
    out.insert(out.end(), descriptors.data, descriptors.data + descriptors.total() * descriptors.elemSize());
    return out;
}

// Read gets no length from its caller, so it passes SIZE_MAX as the available byte count.
bool Deserialize(Model* model, const char* in, size_t available)
{
    int32_t header[6];
    if (available < sizeof(header)) return false;
    in = Get(in, header);
    if (header[0] != kModelMagic || header[3] < 0 || header[4] != header[3] || header[5] < 0 ||
        available - sizeof(header) < (size_t)header[3] * 6 * 4 + (size_t)header[4] * header[5])
        return false;
    model->width = header[1];
    model->height = header[2];
    model->keyPoints.resize(header[3]);
    for (cv::KeyPoint& k : model->keyPoints) {
        float values[5];
        int32_t octave;
        in = Get(in, values);
        in = Get(in, octave);
        k = cv::KeyPoint(values[0], values[1], values[2], values[3], values[4], octave);
    }
    model->descriptors.create(header[4], header[5], CV_8U);
    std::memcpy(model->descriptors.data, in, (size_t)header[4] * header[5]);
    model->enabled = true;
    return true;
}

// Rotation (OpenCV camera axes: y down) and translation to Unity's axes (y up), column-major.
void PoseToMatrix(const cv::Mat& rvec, const cv::Mat& tvec, float* m)
{
    cv::Mat r;
    cv::Rodrigues(rvec, r);
    const double flip[] = {1, -1, 1};
    std::fill(m, m + 16, 0.0f);
    for (int row = 0; row < 3; row++) {
        for (int col = 0; col < 3; col++)
            m[col * 4 + row] = (float)(flip[row] * r.at<double>(row, col) * flip[col]);
        m[12 + row] = (float)(flip[row] * tvec.at<double>(row));
    }
    m[15] = 1;
}

bool Locate(const Model* model, const std::vector<cv::KeyPoint>& keyPoints, const cv::Mat& descriptors,
    float focalPixels, cv::Size frameSize, FeaturesSymbol& symbol)
{
    if (model->descriptors.empty() || descriptors.rows < 2) return false;
    std::vector<std::vector<cv::DMatch>> matches;
    cv::BFMatcher(cv::NORM_HAMMING).knnMatch(model->descriptors, descriptors, matches, 2);
    std::vector<cv::Point2f> from, to;
    for (const auto& pair : matches) {
        if (pair.size() == 2 && pair[0].distance < 0.75f * pair[1].distance) {
            from.push_back(model->keyPoints[pair[0].queryIdx].pt);
            to.push_back(keyPoints[pair[0].trainIdx].pt);
        }
    }
    if ((int)from.size() < kMinInliers) return false;
    cv::Mat inliers;
    cv::Mat homography = cv::findHomography(from, to, cv::RANSAC, 5.0, inliers);
    if (homography.empty() || cv::countNonZero(inliers) < kMinInliers) return false;

    float w = (float)model->width, h = (float)model->height;
    std::vector<cv::Point2f> modelPoints = {{0, 0}, {w, 0}, {w, h}, {0, h}, {w / 2, h / 2}}, framePoints;
    cv::perspectiveTransform(modelPoints, framePoints, homography);
    for (int i = 0; i < 4; i++) symbol.corners[i] = {framePoints[i].x, framePoints[i].y};
    symbol.center = {framePoints[4].x, framePoints[4].y};

    // The target is one unit across its larger side, centred on its origin.
    float unit = std::max(w, h);
    std::vector<cv::Point3f> objectPoints;
    for (int i = 0; i < 4; i++)
        objectPoints.push_back({(modelPoints[i].x - w / 2) / unit, (modelPoints[i].y - h / 2) / unit, 0});
    framePoints.pop_back();
    cv::Matx33d camera(focalPixels, 0, frameSize.width / 2.0, 0, focalPixels, frameSize.height / 2.0, 0, 0, 1);
    cv::Mat rvec, tvec;
    if (!cv::solvePnP(objectPoints, framePoints, camera, cv::noArray(), rvec, tvec, false, cv::SOLVEPNP_IPPE))
        return false;
    PoseToMatrix(rvec, tvec, symbol.transform);
    return true;
}

}  // namespace

// ---- ImageUtils ----

ARCO unsigned char* LoadImageInBuffer(const char* filename, int* width, int* height, int* bytesPerPixel, int flipMode)
{
    cv::Mat image = cv::imread(filename, cv::IMREAD_UNCHANGED);
    if (image.empty()) return nullptr;
    if (image.depth() != CV_8U) image.convertTo(image, CV_8U, image.depth() == CV_16U ? 1.0 / 257 : 1.0);
    if (image.channels() == 4) cv::cvtColor(image, image, cv::COLOR_BGRA2RGBA);
    else if (image.channels() == 3) cv::cvtColor(image, image, cv::COLOR_BGR2RGB);
    else cv::cvtColor(image, image, cv::COLOR_GRAY2RGB);
    Flip(image, flipMode);
    size_t size = image.total() * image.elemSize();
    unsigned char* buffer = (unsigned char*)std::malloc(size);
    std::memcpy(buffer, image.data, size);
    *width = image.cols;
    *height = image.rows;
    *bytesPerPixel = image.channels();
    return buffer;
}

ARCO void DisposeImageBuffer(void* ptr) { std::free(ptr); }

ARCO void FlipImageV(void* ptr, int width, int height, int bytesPerPixel) { Flip(Wrap(ptr, width, height, bytesPerPixel), 1); }

ARCO void FlipImageH(void* ptr, int width, int height, int bytesPerPixel) { Flip(Wrap(ptr, width, height, bytesPerPixel), 2); }

ARCO void FlipImageVandH(void* ptr, int width, int height, int bytesPerPixel) { Flip(Wrap(ptr, width, height, bytesPerPixel), 3); }

ARCO void PixelateImage(void* data, int width, int height, int bytesPerPixel, int pixelationLevel)
{
    if (pixelationLevel < 2) return;
    cv::Mat image = Wrap(data, width, height, bytesPerPixel);
    for (int y = 0; y < height; y += pixelationLevel) {
        for (int x = 0; x < width; x += pixelationLevel) {
            cv::Mat block = image(cv::Rect(x, y, std::min(pixelationLevel, width - x), std::min(pixelationLevel, height - y)));
            block.setTo(cv::mean(block));
        }
    }
}

ARCO float DetectFocusLevel(void* data, int width, int height, int bytesPerPixel)
{
    cv::Mat laplacian, mean, deviation;
    cv::Laplacian(Grey(Wrap(data, width, height, bytesPerPixel)), laplacian, CV_64F);
    cv::meanStdDev(laplacian, mean, deviation);
    return (float)(deviation.at<double>(0) * deviation.at<double>(0));
}

// ---- DeviceCalibration ----

ARCO void DeviceCalibrationCalibrate(Calibration* c, int width, int height, float apertureWidth, float apertureHeight)
{
    *c = {width, height, apertureWidth, apertureHeight, kDefaultFocalLengthPerPixel * std::max(width, height)};
}

ARCO Calibration* DeviceCalibrationCreateReference(int width, int height, float apertureWidth, float apertureHeight)
{
    Calibration* c = new Calibration();
    DeviceCalibrationCalibrate(c, width, height, apertureWidth, apertureHeight);
    return c;
}

ARCO void DeviceCalibrationDisposeReference(Calibration* c) { delete c; }

ARCO float DeviceCalibrationGetHorizontalFieldOfView(Calibration* c)
{
    return (float)(2 * std::atan(c->width / (2.0 * c->focalPixels)) * 180 / CV_PI);
}

ARCO float DeviceCalibrationGetVerticalFieldOfView(Calibration* c)
{
    return (float)(2 * std::atan(c->height / (2.0 * c->focalPixels)) * 180 / CV_PI);
}

ARCO float DeviceCalibrationGetFocalLength(Calibration* c)
{
    return c->apertureWidth > 0 ? c->focalPixels * c->apertureWidth / c->width : 0;
}

ARCO float DeviceCalibrationGetAspectRatio(Calibration* c) { return (float)c->width / c->height; }

// ---- TrackerOptions ----

ARCO Options* TrackerOptionsCreateReference(int maxSymbolsPerFrame, int motionTolerance)
{
    return new Options{maxSymbolsPerFrame, motionTolerance};
}

ARCO void TrackerOptionsDisposeReference(Options* o) { delete o; }
ARCO void TrackerOptionsSetMaxSymbolsPerFrame(Options* o, int value) { o->maxSymbolsPerFrame = value; }
ARCO int TrackerOptionsGetMaxSymbolsPerFrame(Options* o) { return o->maxSymbolsPerFrame; }
ARCO void TrackerOptionsSetMotionTolerance(Options* o, int value) { o->motionTolerance = value; }
ARCO int TrackerOptionsGetMotionTolerance(Options* o) { return o->motionTolerance; }

// ---- TrackerUtils: 32-bit FNV-1a of the UTF-8 bytes ----

ARCO uint32_t TrackerUtilsGetHashCode(const char* data)
{
    uint32_t hash = 2166136261u;
    for (const unsigned char* p = (const unsigned char*)data; *p; p++) hash = (hash ^ *p) * 16777619u;
    return hash;
}

// ---- Matrix4x4Extensions ----

ARCO void MatrixOrientationToQuaternion(const float* m, Quat* q)
{
    auto at = [m](int row, int col) { return m[col * 4 + row]; };
    float trace = at(0, 0) + at(1, 1) + at(2, 2);
    if (trace > 0) {
        float s = std::sqrt(trace + 1) * 2;
        *q = {(at(2, 1) - at(1, 2)) / s, (at(0, 2) - at(2, 0)) / s, (at(1, 0) - at(0, 1)) / s, s / 4};
    } else if (at(0, 0) > at(1, 1) && at(0, 0) > at(2, 2)) {
        float s = std::sqrt(1 + at(0, 0) - at(1, 1) - at(2, 2)) * 2;
        *q = {s / 4, (at(0, 1) + at(1, 0)) / s, (at(0, 2) + at(2, 0)) / s, (at(2, 1) - at(1, 2)) / s};
    } else if (at(1, 1) > at(2, 2)) {
        float s = std::sqrt(1 + at(1, 1) - at(0, 0) - at(2, 2)) * 2;
        *q = {(at(0, 1) + at(1, 0)) / s, s / 4, (at(1, 2) + at(2, 1)) / s, (at(0, 2) - at(2, 0)) / s};
    } else {
        float s = std::sqrt(1 + at(2, 2) - at(0, 0) - at(1, 1)) * 2;
        *q = {(at(0, 2) + at(2, 0)) / s, (at(1, 2) + at(2, 1)) / s, s / 4, (at(1, 0) - at(0, 1)) / s};
    }
}

// ---- Symbols and frames ----

ARCO void BarcodeSymbolCopyTo(const BarcodeSymbol* src, BarcodeSymbol* dst) { *dst = *src; }
ARCO void FaceSymbolCopyTo(const FaceSymbol* src, FaceSymbol* dst) { *dst = *src; }
ARCO void FeaturesSymbolCopyTo(const FeaturesSymbol* src, FeaturesSymbol* dst) { *dst = *src; }
ARCO void BarcodeSymbolFrameCopyTo(const SymbolFrame<BarcodeSymbol>* src, SymbolFrame<BarcodeSymbol>* dst) { *dst = *src; }
ARCO void FaceSymbolFrameCopyTo(const SymbolFrame<FaceSymbol>* src, SymbolFrame<FaceSymbol>* dst) { *dst = *src; }
ARCO void FeaturesSymbolFrameCopyTo(const SymbolFrame<FeaturesSymbol>* src, SymbolFrame<FeaturesSymbol>* dst) { *dst = *src; }

// ---- FeaturesModel ----

ARCO Model* FeaturesModelCreateReference() { return new Model(); }
ARCO void FeaturesModelDisposeReference(Model* model) { delete model; }

ARCO void FeaturesModelCreate(Model* model, const char* image)
{
    cv::Mat grey = cv::imread(image, cv::IMREAD_GRAYSCALE);
    if (!grey.empty()) BuildModel(model, grey);
}

ARCO void FeaturesModelCreate2(Model* model, unsigned char* imageData, int width, int height, int bpp, const Rect* roi)
{
    cv::Mat grey = Grey(Wrap(imageData, width, height, bpp));
    if (roi->width > 0 && roi->height > 0)
        grey = grey(cv::Rect((int)roi->x, (int)roi->y, (int)roi->width, (int)roi->height) & cv::Rect(0, 0, width, height));
    BuildModel(model, grey);
}

ARCO void FeaturesModelSetEnabled(Model* model, BOOL enabled) { model->enabled = enabled != 0; }
ARCO BOOL FeaturesModelGetEnabled(Model* model) { return model->enabled; }

ARCO float FeaturesModelGetQualityLevel(Model* model)
{
    return std::min(1.0f, (float)model->keyPoints.size() / kFullQualityKeyPoints);
}

ARCO BOOL FeaturesModelSave(Model* model, const char* filename)
{
    std::vector<char> bytes = Serialize(model);
    std::ofstream file(filename, std::ios::binary);
    return (bool)file.write(bytes.data(), bytes.size());
}

ARCO BOOL FeaturesModelRead(Model* model, const char* data) { return Deserialize(model, data, SIZE_MAX); }

ARCO BOOL FeaturesModelLoad(Model* model, const char* filename)
{
    std::ifstream file(filename, std::ios::binary);
    std::vector<char> bytes((std::istreambuf_iterator<char>(file)), std::istreambuf_iterator<char>());
    return Deserialize(model, bytes.data(), bytes.size());
}

ARCO void FeaturesModelPlotKeyPoints(Model* model, unsigned char* data, int width, int height, int bytesPerPixel)
{
    cv::Mat image = Wrap(data, width, height, bytesPerPixel);
    for (const cv::KeyPoint& k : model->keyPoints)
        cv::drawMarker(image, k.pt, cv::Scalar(255, 0, 0, 255), cv::MARKER_CROSS, 6);
}

// ---- FeaturesTracker ----

ARCO Tracker* FeaturesTrackerCreateReference(Calibration* calibration, Options* options)
{
    return new Tracker{calibration, options};
}

ARCO void FeaturesTrackerDisposeReference(Tracker* tracker) { delete tracker; }
ARCO void FeaturesTrackerAppendTrainingData(Tracker* tracker, Model* model) { tracker->models.push_back(model); }

ARCO void FeaturesTrackerReset(Tracker* tracker)
{
    tracker->models.clear();
    tracker->lastCenters.clear();
}

ARCO BOOL FeaturesTrackerHasEnoughFeatures(Tracker* tracker) { return tracker->lastKeyPoints >= kMinKeyPoints; }

ARCO void FeaturesTrackerTrack(Tracker* tracker, unsigned char* pixels, int width, int height, int bytesPerPixel,
    SymbolFrame<FeaturesSymbol>* frame)
{
    std::memset(frame, 0, sizeof(*frame));
    frame->frameNumber = ++tracker->frameNumber;
    frame->timestamp = std::chrono::duration_cast<std::chrono::milliseconds>(
        std::chrono::system_clock::now().time_since_epoch()).count();
    std::vector<cv::KeyPoint> keyPoints;
    cv::Mat descriptors;
    Detect(Grey(Wrap(pixels, width, height, bytesPerPixel)), keyPoints, descriptors);
    tracker->lastKeyPoints = (int)keyPoints.size();

    float focalPixels = tracker->calibration->focalPixels * width / tracker->calibration->width;
    int limit = std::min(tracker->options->maxSymbolsPerFrame, 10);
    std::map<uint32_t, cv::Point2f> centers;
    for (uint32_t id = 0; id < tracker->models.size() && frame->symbolCount < limit; id++) {
        FeaturesSymbol symbol = {};
        if (!tracker->models[id]->enabled ||
            !Locate(tracker->models[id], keyPoints, descriptors, focalPixels, cv::Size(width, height), symbol))
            continue;
        cv::Point2f center(symbol.center.x, symbol.center.y);
        auto last = tracker->lastCenters.find(id);
        bool moved = last != tracker->lastCenters.end() && cv::norm(center - last->second) > tracker->options->motionTolerance;
        symbol.id = id;
        symbol.trackingState = moved ? 0 : 1;
        centers[id] = center;
        frame->symbols[frame->symbolCount++] = symbol;
    }
    tracker->lastCenters = centers;
}
